/*
 * WPF DataGrid template column with a fixed string Id and two flags, IsVisible and IsAvailable,
 * which together drive the column's Visibility. Its width, order and visibility can be written to
 * and restored from an ExtendedGridColumnProfile. Property change notifications are marshalled to
 * the UI thread. The derived ExtendedGridColumnWithCell adds the index that rows use to find the
 * matching cell.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using ElbeBex.RcuV2.Annotations;

namespace ElbeBex.RcuV2
{
    public class ExtendedGridColumn : DataGridTemplateColumn, INotifyPropertyChanged
    {
        /// <summary>
        /// Starts false, but Visibility is recomputed only when IsVisible or IsAvailable changes,
        /// so until then the column keeps the DataGridColumn default.
        /// </summary>
        private bool _isVisible;
        private bool _isAvailable = true;

        protected ExtendedGridColumn(string id)
        {
            if (id == null)
                throw new ArgumentNullException(nameof(id));
            Id = id;
        }

        #region Visibility

        public bool IsAvailable
        {
            get => _isAvailable;
            set
            {
                if (value == _isAvailable)
                    return;

                _isAvailable = value;
                OnPropertyChanged(nameof(IsAvailable));
                UpdateVisibility();
            }
        }

        /// <summary>
        /// Both flags must be true to show the column; for example, IsVisible true with IsAvailable
        /// false gives Collapsed.
        /// </summary>
        private void UpdateVisibility()
        {
            Visibility = IsVisible && IsAvailable
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (value == _isVisible)
                    return;
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
                UpdateVisibility();
            }
        }

        #endregion
        #region Name

        public string Id { get; }

        /// <summary>
        /// Reads and writes the column Header, and setting the same text again raises no
        /// notification.
        /// </summary>
        public virtual string DisplayName
        {
            get => Header?.ToString();
            set
            {
                if (Equals(Header, value))
                    return;
                Header = value;
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        #endregion
        #region Save/load

        /// <summary>
        /// Загрузка профиля в текущию колонку.
        /// </summary>
        public virtual void Load(ExtendedGridColumnProfile profile)
        {
            // Applied on the UI thread because it sets DataGridColumn dependency properties; a
            // negative DisplayIndex in the profile keeps the column's current position.
            Execute.OnUIThread(() =>
            {
                IsVisible = profile.IsVisible;
                Width = profile.Width;
                if (profile.DisplayIndex >= 0)
                    DisplayIndex = profile.DisplayIndex;
            });
        }

        /// <summary>
        /// IsVisible is taken from the effective Visibility, so a column hidden only because
        /// IsAvailable is false is saved as not visible; Width records ActualWidth rather than the
        /// declared Width.
        /// </summary>
        public virtual ExtendedGridColumnProfile Save()
        => new ExtendedGridColumnProfile() { IsVisible = Visibility == Visibility.Visible, Width = ActualWidth, DisplayIndex = DisplayIndex };
        #endregion
        #region Notify

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            // Raised through Execute.OnUIThread so handlers run on the UI thread even when a flag
            // is set from a background thread.
            Execute.OnUIThread(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
        }

        #endregion
    }

    public class ExtendedGridColumnWithCell : ExtendedGridColumn
    {
        /// <summary>
        /// ExtendedGridRow.Select and Deselect use columnIndex as an index into the row's cell
        /// list, so it must match the position of this column's cell in every row.
        /// </summary>
        public ExtendedGridColumnWithCell(string id, int columnIndex)
            : base(id)
        {
            ColumnIndex = columnIndex;
        }

        public int ColumnIndex { get; set; }
    }
}

/*
 * Abstract base for one grid row, which owns its cells as an all-active Caliburn conductor.
 * UpdateCfg and UpdateRtt call the subclass's read method and turn the value, a null result or a
 * thrown exception into a Sample. That same sample is then pushed to every cell. The row also
 * keeps bindable refresh, tooltip and visibility state, and saves and restores its visibility
 * through ExtendedGridRowProfile. It forwards grid cell selection to the cell at the column's
 * ColumnIndex.
 */
using System;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Windows;
using Caliburn.Micro;
using CommonKit;

namespace ElbeBex.RcuV2
{
    public abstract class ExtendedGridRow<TRtt, TCfg> : Conductor<ExtendedGridCell<TRtt, TCfg>>.Collection.AllActive, ISupportSelection, IDisposable
    {
        #region Public properties

        #region Data updates indicator

        private bool _isDataRefreshing;

        /// <summary>
        /// True only while UpdateRtt awaits its read; UpdateCfg does not set it.
        /// </summary>
        public bool IsDataRefreshing
        {
            get => _isDataRefreshing;
            set
            {
                if (value == _isDataRefreshing)
                    return;
                _isDataRefreshing = value;
                NotifyOfPropertyChange(() => IsDataRefreshing);
            }
        }

        #endregion
        #region Tooltips

        private string _toolTip;

        public string ToolTip
        {
            get => _toolTip;
            set
            {
                if (value == _toolTip)
                    return;
                _toolTip = value;
                NotifyOfPropertyChange(() => ToolTip);
            }
        }

        #endregion
        #region Visibility

        private bool _isVisible = true;

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (value == _isVisible)
                    return;
                _isVisible = value;
                NotifyOfPropertyChange(() => IsVisible);
            }
        }
        #endregion
        #region Name

        public string Id { get; }

        #endregion
        #region Save/load

        public void Load(ExtendedGridRowProfile profile)
        {
            IsVisible = profile.IsVisible;
        }

        public ExtendedGridRowProfile Save()
        {
            return new ExtendedGridRowProfile() { IsVisible = IsVisible };
        }
        #endregion

        #endregion

        #region Public methods

        /// <summary>
        /// The read never propagates an exception: a null value becomes a Sample carrying an
        /// exception with a resource message, and a thrown exception becomes a Sample carrying that
        /// exception. Because of ConfigureAwait(false), the cells may be updated on a thread-pool
        /// thread, so Update implementations cannot assume the UI thread.
        /// </summary>
        public async Task UpdateCfg()
        {
            Sample<TCfg> sample = null;
            try
            {

                var sw = new Stopwatch();
                sw.Start();
                var sampleValue = await InternalReadCfg().ConfigureAwait(false);
                sw.Stop();
                OnCfgUpdate(sw.Elapsed);
                sample = sampleValue == null ? new Sample<TCfg>(new Exception(RS.ControlChannelRowViewModel_UpdateValues_BeaconIsOnOffState)) : new Sample<TCfg>(sampleValue);
            }
            catch (Exception ex)
            {
                sample = new Sample<TCfg>(ex);
            }
            // Every cell receives the same sample instance, whether it holds a value or an error.
            Items.ForEach(c => c.Update(sample));
        }

        public async Task UpdateRtt()
        {
            Sample<TRtt> sample = null;
            try
            {
                IsDataRefreshing = true;
                var sw = new Stopwatch();
                var sampleValue = await InternalReadRtt().ConfigureAwait(false);
                sw.Stop();
                OnRttUpdate(sw.Elapsed);
                sample = sampleValue == null ? new Sample<TRtt>(new Exception(RS.ControlChannelRowViewModel_UpdateValues_BeaconIsOnOffState)) : new Sample<TRtt>(sampleValue);

            }
            catch (Exception ex)
            {
                sample = new Sample<TRtt>(ex);
            }
            finally
            {
                // Cleared in finally so the indicator resets even when the read throws, and before
                // the cells are updated.
                IsDataRefreshing = false;
            }

            Items.ForEach(c => c.Update(sample));
        }

      

        #endregion

        #region Protected methods

        protected abstract Task<TCfg> InternalReadCfg();

        protected abstract Task<TRtt> InternalReadRtt();

        #endregion

        #region Private methods

        private void OnCfgUpdate(TimeSpan swElapsed)
        {
        }

        private void OnRttUpdate(TimeSpan swElapsed)
        {
        }

        #endregion

        protected ExtendedGridRow(string id)
        {
            if (id == null)
                throw new ArgumentNullException(nameof(id));
            Id = id;
        }

        #region IDisposable

        /// <summary>
        /// Disposes each cell in Items; the list itself is not cleared afterwards.
        /// </summary>
        public virtual void Dispose()
        {
            foreach (var item in Items)
                item.Dispose();
        }

        #endregion

        #region ISupportSelection
        /// <summary>
        /// Assumes the column's ColumnIndex is a valid position in Items; otherwise indexing Items
        /// throws.
        /// </summary>
        public void Select(ExtendedGridColumnWithCell column)
        {
            Items[column.ColumnIndex].IsSelected = true;
        }

        public void Deselect(ExtendedGridColumnWithCell column)
        {
            Items[column.ColumnIndex].IsSelected = false;
        }

        #endregion
    }
}

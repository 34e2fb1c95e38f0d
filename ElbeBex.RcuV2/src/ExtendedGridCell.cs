/*
 * Abstract base for one cell in a grid row. It is a Caliburn screen that receives TRtt and TCfg
 * samples pushed by its owning ExtendedGridRow. It exposes bindable tooltip, selection and
 * visibility state, and each setter raises a change notification only when the value actually
 * differs.
 */
using System;
using System.Runtime.CompilerServices;
using CommonKit;

namespace ElbeBex.RcuV2
{
    public abstract class ExtendedGridCell<TRtt, TCfg> : Caliburn.Micro.Screen, IDisposable
    {
        #region Public methods

        /// <summary>
        /// ExtendedGridRow.UpdateRtt calls this with a sample built from either the read value or
        /// an exception, so implementations must handle both kinds.
        /// </summary>
        public abstract void Update(Sample<TRtt> data);
        public abstract void Update(Sample<TCfg> data);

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
        #region IsSelected

        private bool _isSelected;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (value == _isSelected)
                    return;
                _isSelected = value;
                NotifyOfPropertyChange(() => IsSelected);
            }
        }
        #endregion
        #region Visibility

        /// <summary>
        /// Cells start visible, independently of the row's own IsVisible flag.
        /// </summary>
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
        #region Disposable

        /// <summary>
        /// Empty by default; ExtendedGridRow.Dispose calls it on each cell, so subclasses that hold
        /// resources override it.
        /// </summary>
        public virtual void Dispose()
        { }
    }

    #endregion
}

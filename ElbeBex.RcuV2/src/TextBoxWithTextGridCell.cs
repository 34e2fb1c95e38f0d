/*
 * Grid cell base that shows a read-only numeric value beside the edited one. Runtime samples fill
 * ViewedValue through the subclass selector, and config samples fill EditedValue unless the user
 * is editing.
 */
using System;

namespace ElbeBex.RcuV2
{
    public abstract class TextBoxWithTextGridCell<TRtt, TCfg> : TextBoxGridCell<TRtt, TCfg> 
    {
        private double? _viewedValue;

        protected abstract double? InternalSelectViewedValue(TRtt dataValue);


        public override void Update(CommonKit.Sample<TRtt> data)
        {
            ViewedValue = data.IsError ? null : InternalSelectViewedValue(data.Value);
        }


        public double? ViewedValue
        {
            get { return _viewedValue; }
            set
            {
                // Nullable Equals treats two nulls as equal, so repeated error samples raise no
                // change notification.
                if (value.Equals(_viewedValue)) return;
                _viewedValue = value;
                NotifyOfPropertyChange(() => ViewedValue);
            }
        }


        public override void Update(CommonKit.Sample<TCfg> data)
        {
            // While the user is editing, incoming config samples are skipped, so they cannot
            // overwrite the user's input.
            if (IsEditing) return;
            EditedValue = data.IsError ? null : InternalSelectEditedValue(data.Value);
        }
    }
}

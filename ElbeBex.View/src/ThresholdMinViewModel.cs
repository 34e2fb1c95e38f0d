/*
 * A separate tile type with the same limit logic; Caliburn.Micro's name-based view lookup can
 * match it to its own view.
 */
using System;

namespace ElbeBex.View
{
    public class ThresholdMinViewModel : ThresholdMinMaxViewModel
    {
        public ThresholdMinViewModel(string valueFormat, string limitsFormat, Action<ThresholdMinMaxViewModel> editCallback) 
            : base(valueFormat, limitsFormat, editCallback)
        {
        }
    }
}

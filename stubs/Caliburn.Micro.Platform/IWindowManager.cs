// Stand-in for Caliburn.Micro 3 (WPF platform): the window manager the ElbeBex parts call.
using System.Collections.Generic;

namespace Caliburn.Micro
{
    public interface IWindowManager
    {
        /// <summary>Shows the view of rootModel as a modal window; the answer is the window's DialogResult.</summary>
        bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null);

        /// <summary>Shows the view of rootModel in a window and returns at once.</summary>
        void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }
}

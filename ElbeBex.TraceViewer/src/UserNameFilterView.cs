/*
 * WPF view for the user name tag filter; it adds nothing to TagsFilterView.
 */
using System.Windows;

namespace ElbeBex.TraceViewer
{
    public class UserNameFilterView : TagsFilterView
    {
        public UserNameFilterView()
        {
            
        }

    }
}

/*
 * WPF view for the object tag filter; it adds nothing to TagsFilterView.
 */
using System.Windows;

namespace ElbeBex.TraceViewer
{
    public class ObjectFilterView : TagsFilterView
    {
        public ObjectFilterView()
        {

        }
    }
}

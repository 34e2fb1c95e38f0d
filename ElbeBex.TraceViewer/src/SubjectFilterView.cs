/*
 * WPF view for the subject tag filter; it adds nothing to TagsFilterView.
 */
using System.Windows;

namespace ElbeBex.TraceViewer
{
    public class SubjectFilterView : TagsFilterView
    {
        public SubjectFilterView()
        {
        }
    }
}

/*
 * WPF view for the address tag filter; it adds nothing to TagsFilterView.
 */
using System.Windows;

namespace ElbeBex.TraceViewer
{
    public class AddressFilterView : TagsFilterView
    {
        public AddressFilterView()
        {
            
        }
    }
}

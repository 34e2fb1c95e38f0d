/*
 * View class that adds nothing to ExtendedGridView beyond an empty constructor.
 */
using System.Windows.Controls;

namespace ElbeBex.RcuV2
{
    public class GlideModDeviceView : ExtendedGridView
    {
        public GlideModDeviceView()
        {
        }
    }
}

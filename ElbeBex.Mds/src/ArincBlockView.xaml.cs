/*
 * Empty view class deriving from ControlsGroupView; its constructor adds nothing.
 */
using System.Windows.Controls;

namespace ElbeBex.Mds
{
    public class ArincBlockWordView : ControlsGroupView
    {
        public ArincBlockWordView()
        {
        }
    }
}

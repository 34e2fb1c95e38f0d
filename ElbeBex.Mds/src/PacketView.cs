/*
 * WPF view for the packet editor, using ControlsGroupView unchanged.
 */
using System.Windows.Controls;

namespace ElbeBex.Mds
{
	public class PacketView : ControlsGroupView
	{
		public PacketView()
		{
		}
	}
}

/*
 * WPF view for the send parameter group, using ControlsGroupView unchanged.
 */
using System.Windows.Controls;

namespace ElbeBex.Mds
{
	public class SendParamView : ControlsGroupView
	{
		public SendParamView()
		{
		}
	}
}

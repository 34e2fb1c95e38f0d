using System.Windows.Controls;

namespace ElbeBex.DeviceBrowser
{
	/// <summary>
	/// Interaction logic for InfraSingleDeviceView.xaml
	/// </summary>
	public partial class InfraSingleDeviceView : UserControl
	{
		public InfraSingleDeviceView()
		{
			// Loads the XAML markup; named elements stay null until this runs.
			InitializeComponent();
		}
	}
}

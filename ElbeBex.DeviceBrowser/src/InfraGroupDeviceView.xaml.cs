using System.Windows.Controls;

namespace ElbeBex.DeviceBrowser
{
	/// <summary>
	/// Interaction logic for InfraGroupDeviceView.xaml
	/// </summary>
	public partial class InfraGroupDeviceView : UserControl
	{
		public InfraGroupDeviceView()
		{
			// Loads the XAML markup; named elements stay null until this runs.
			InitializeComponent();
		}
	}
}

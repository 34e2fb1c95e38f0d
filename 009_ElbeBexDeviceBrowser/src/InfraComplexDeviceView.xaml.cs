using System.Windows.Controls;

namespace ElbeBex.DeviceBrowser
{
	public partial class InfraComplexDeviceView : UserControl
	{
	    /// <summary>
	    /// The XAML declares no content, so this view renders empty.
	    /// </summary>
	    public InfraComplexDeviceView()
	    {
	        this.InitializeComponent();
	    }
	}
}

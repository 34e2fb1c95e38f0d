using System.Windows.Controls;

namespace ElbeBex.DeviceBrowser
{
	public partial class InfraComplexDeviceView : UserControl
	{
	    /// <summary>
	    /// Shows the node header and, while expanded, its child nodes.
	    /// </summary>
	    public InfraComplexDeviceView()
	    {
	        this.InitializeComponent();
	    }
	}
}

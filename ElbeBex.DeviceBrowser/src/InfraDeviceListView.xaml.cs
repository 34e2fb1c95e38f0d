/*
 * Code-behind that only loads the list view's XAML layout.
 */
using System.Windows.Controls;

namespace ElbeBex.DeviceBrowser
{
	public partial class InfraDeviceListView : UserControl
	{
	    public InfraDeviceListView()
	    {
	        this.InitializeComponent();
	    }
	}
}

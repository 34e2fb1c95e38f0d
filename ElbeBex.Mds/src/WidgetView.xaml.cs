/*
 * Code-behind whose only job is loading the WidgetView XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ElbeBex.Mds
{
	public partial class WidgetView
	{
		public WidgetView()
		{
			InitializeComponent();
		}
	}
}

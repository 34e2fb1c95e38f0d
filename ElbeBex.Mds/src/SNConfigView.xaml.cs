/*
 * Code-behind whose only job is loading the SNConfigView XAML markup.
 */
using System.Windows;

namespace ElbeBex.Mds
{
	public partial class SNConfigView
	{
		public SNConfigView()
		{
			InitializeComponent();
		}
	}
}

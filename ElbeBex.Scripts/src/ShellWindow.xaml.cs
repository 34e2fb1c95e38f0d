/*
 * Code-behind for the Metro shell window; it only loads its XAML content.
 */
using MahApps.Metro.Controls;

namespace ElbeBex.Scripts
{
	public partial class ShellWindow : MetroWindow
	{
		public ShellWindow()
		{
			InitializeComponent();
		}
	}
}

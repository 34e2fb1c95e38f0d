using System.Windows;

namespace ElbeBex.Mds
{
	public partial class UserConfigView
	{
		/// <summary>
		/// Empty constructor: no InitializeComponent call here.
		/// </summary>
		public UserConfigView()
		{
		}
	}
}

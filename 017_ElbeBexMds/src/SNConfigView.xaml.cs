using System.Windows;

namespace ElbeBex.Mds
{
	public partial class SNConfigView
	{
		/// <summary>
		/// Empty constructor: no InitializeComponent call here.
		/// </summary>
		public SNConfigView()
		{
		}
	}
}

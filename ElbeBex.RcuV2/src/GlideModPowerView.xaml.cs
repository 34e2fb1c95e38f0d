using System.Windows.Controls;

namespace ElbeBex.RcuV2
{
	/// <summary>
	/// Логика взаимодействия для GlideModPowerView.xaml
	/// </summary>
	public partial class GlideModPowerView : UserControl
	{
		/// <summary>
		/// Only loads the XAML; the Update and Save buttons bind by name.
		/// </summary>
		public GlideModPowerView()
		{
			InitializeComponent();
		}
	}
}

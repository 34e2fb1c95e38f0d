/*
 * Code-behind for the common window; its constructor only loads the XAML-defined content.
 */
namespace ElbeBex.Rcu
{
    using MahApps.Metro.Controls;

    public partial class CommonWindowView
    {
        public CommonWindowView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for the second DME window; its constructor only loads the XAML-defined window
 * content.
 */
using System.Windows.Controls;

namespace ElbeBex.Rcu
{
    using MahApps.Metro.Controls;
    using ElbeBex.View;

    public partial class DME2WindowView
    {
        public DME2WindowView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Defines a MahApps MetroWindow whose constructor only loads the content declared in its XAML.
 */
namespace ElbeBex.Cfg
{
    using MahApps.Metro.Controls;
    using System.Windows;

    /// <summary>
    /// Interaction logic for CfgComplexWindowView.xaml
    /// </summary>
    public partial class CfgComplexWindowView : MetroWindow
    {
        public CfgComplexWindowView()
        {
            // Named XAML elements stay null until this call runs.
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for the trace viewer MetroWindow; it only loads its XAML markup.
 */
using System.Windows;
using MahApps.Metro.Controls;

namespace ElbeBex.TraceViewer
{
    public partial class TraceViewerWindowView : MetroWindow
    {
        public TraceViewerWindowView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for the calibration table view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace ElbeBex.Rdf
{
    public partial class CalibrationTableView : UserControl
    {
        public CalibrationTableView()
        {
            InitializeComponent();
        }
    }
}

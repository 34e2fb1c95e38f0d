/*
 * Code-behind of a XAML user control; the constructor just loads its markup.
 */
using System.Windows.Controls;

namespace ElbeBex.Rdf
{
    public partial class WorkDateTimeView : UserControl
    {
        public WorkDateTimeView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for the problem list view; the constructor loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElbeBex.DmRcu
{
    public partial class PorblemListView : UserControl
    {
        public PorblemListView()
        {
            InitializeComponent();
        }


       
    }
}

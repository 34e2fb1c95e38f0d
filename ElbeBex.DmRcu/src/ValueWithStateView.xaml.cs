using System.Windows.Controls;

namespace ElbeBex.DmRcu
{
    /// <summary>One row of a value-with-state group (ValueWithStateViewModel).</summary>
    public partial class ValueWithStateView : UserControl
    {
        public ValueWithStateView()
        {
            InitializeComponent();
        }
    }
}

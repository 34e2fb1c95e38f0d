using System.Windows.Controls;

namespace ElbeBex.DmRcu
{
    /// <summary>The actions of the selected global service.</summary>
    public partial class ServiceView : UserControl
    {
        public ServiceView()
        {
            InitializeComponent();
        }
    }
}

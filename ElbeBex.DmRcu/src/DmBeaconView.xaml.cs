/*
 * Code-behind for the beacon user control; the constructor only loads its XAML layout through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services.DmV4;

namespace ElbeBex.DmRcu
{
    /// <summary>
    /// Логика взаимодействия для DmBeaconView.xaml
    /// </summary>
    public partial class DmBeaconView : UserControl
    {
        public DmBeaconView()
        {
            InitializeComponent();
        }

    }
}

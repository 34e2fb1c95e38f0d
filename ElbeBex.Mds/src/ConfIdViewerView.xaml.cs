/*
 * Code-behind for a ControlsGroupView; the constructor only loads the XAML layout through
 * InitializeComponent.
 */
using Caliburn.Micro;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services.Gspn1.Cuba;
using System.Windows;
using System.Windows.Controls;

namespace ElbeBex.Mds
{
    /// <summary>
    /// Логика взаимодействия для ConfIdViewerView.xaml
    /// </summary>
    public partial class ConfIdViewerView : ControlsGroupView
    {
        public ConfIdViewerView()
        {
            InitializeComponent();
        }
    }
}

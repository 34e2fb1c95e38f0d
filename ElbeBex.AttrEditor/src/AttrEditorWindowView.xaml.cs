/*
 * Code-behind for a MahApps Metro window whose constructor only loads the layout and controls
 * declared in the matching XAML file.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MahApps.Metro;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

namespace ElbeBex.AttrEditor
{
    /// <summary>
    /// Логика взаимодействия для AttrEditorWindowView.xaml
    /// </summary>
    public partial class AttrEditorWindowView : MetroWindow
    {
        public AttrEditorWindowView()
        {
            InitializeComponent();
        }
    }
}

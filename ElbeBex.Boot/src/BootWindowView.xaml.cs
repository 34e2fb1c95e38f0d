/*
 * Backs the boot window's markup, and its constructor only builds the window from that markup.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;

namespace ElbeBex.Boot
{
    /// <summary>
    /// Interaction logic for BootWindowView.xaml
    /// </summary>
    public partial class BootWindowView
    {
        public BootWindowView()
        {
            // Named controls declared in the markup stay null until this call returns.
            InitializeComponent();
        }
    }
}

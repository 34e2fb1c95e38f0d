/*
 * Code-behind for a user control that loads its XAML and disposes its Screen member on Dispose;
 * its finalizer does nothing.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ElbeBex.Rdf
{
    public partial class MainPageView : UserControl, IDisposable
    {
        public MainPageView()
        {
            InitializeComponent();
        }

        ~MainPageView()
        {
        }

        public void Dispose()
        {
            Screen.Dispose();
        }
    }
}

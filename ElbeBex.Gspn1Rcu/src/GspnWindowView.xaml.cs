/*
 * Code-behind for the main window that toggles its maximized state when the border is
 * double-clicked.
 */
using System;
using System.Windows.Input;
using MahApps.Metro.Controls;

namespace ElbeBex.Gspn1Rcu
{
    public partial class GspnWindowView : MetroWindow
    {
        public GspnWindowView()
        {
            InitializeComponent();
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a ClickCount of exactly 2 acts; single and triple clicks are ignored.
            if (e.ClickCount != 2)
                return;

            switch (WindowState)
            {
                case System.Windows.WindowState.Normal:
                    WindowState = System.Windows.WindowState.Maximized;
                    break;
                // A minimized window goes straight to maximized rather than back to normal.
                case System.Windows.WindowState.Minimized:
                    WindowState = System.Windows.WindowState.Maximized;
                    break;
                case System.Windows.WindowState.Maximized:
                    WindowState = System.Windows.WindowState.Normal;
                    break;
                // Reached only for a value outside the three defined window states.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}

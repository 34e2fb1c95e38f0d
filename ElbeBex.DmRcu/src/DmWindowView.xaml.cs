/*
 * Code-behind for the main window: besides loading its markup, it switches the window state when a
 * border is double-clicked. A normal or minimized window becomes maximized, a maximized window
 * returns to normal, single clicks do nothing, and any other state value throws.
 */
namespace ElbeBex.DmRcu
{
  using MahApps.Metro.Controls;

  using System;
  using System.Windows;
  using System.Windows.Input;

  public partial class DmWindowView : MetroWindow
  {
    public DmWindowView()
    {
      this.InitializeComponent();
    }

    private void Border_MouseDown(object sender, MouseButtonEventArgs e)
    {
      if (e.ClickCount == 2)
      {
        // Смена состояния окна
        switch (this.WindowState)
        {
          case WindowState.Normal:
            {
              this.WindowState = WindowState.Maximized;
              break;
            }
          case WindowState.Minimized:
            {
              this.WindowState = WindowState.Maximized;
              break;
            }
          case WindowState.Maximized:
            {
              this.WindowState = WindowState.Normal;
              break;
            }
          default:
            throw new ArgumentOutOfRangeException();
        }
      }
    }
  }
}

// Stand-in for MahApps.Metro.Controls.MetroProgressBar: a plain WPF ProgressBar.
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class MetroProgressBar : ProgressBar
    {
    }
}

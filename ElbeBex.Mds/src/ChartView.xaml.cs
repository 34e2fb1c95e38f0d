/*
 * Code-behind for the chart control; its constructor only loads the content defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using ElbeBex.Mds;
using LiveCharts;
using LiveCharts.Wpf;
using ElbeBex.Mds.Drivers;
using ElbeBex.View;

namespace ElbeBex.Mds;

public partial class ChartView : UserControl
{
    public ChartView()
    {
        InitializeComponent();
    }
}

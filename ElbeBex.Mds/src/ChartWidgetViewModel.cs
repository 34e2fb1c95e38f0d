/*
 * Holds a ChartViewModel as an activated child in a widget six units wide, and passes chart
 * updates and JPEG export straight to it.
 */
using System.Threading.Tasks;
using Caliburn.Micro;
using Tormeno.Net.Desc;
using ElbeBex.Mds.Drivers;
using ElbeBex.View;

namespace ElbeBex.Mds;

public class ChartWidgetViewModel : WidgetViewModel
{
    private readonly ChartViewModel _chart;

    public ChartWidgetViewModel()
    {
        Width = 6;
        _chart = new ChartViewModel();
        ActivateItem(_chart);
    }

    public Task SaveDataToJpegFile(DeviceWaveFormDataArgs arg, string fileName) => _chart.SaveDataToJpegFile(arg, fileName);


    public void UpdateCharts(DeviceWaveFormDataArgs args)
    {
        _chart.UpdateCharts(args);
    }
}

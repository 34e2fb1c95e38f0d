// Stand-in for LiveCharts.ISeries and LiveCharts.SeriesCollection: the series of a chart, each with
// its values, in a list that reports its changes.
using System.Collections.ObjectModel;

namespace LiveCharts
{
    public interface ISeries
    {
        IChartValues Values { get; set; }
    }

    public class SeriesCollection : ObservableCollection<ISeries>
    {
    }
}

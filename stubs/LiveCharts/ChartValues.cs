// Stand-in for LiveCharts.IChartValues and LiveCharts.ChartValues<T>: the values of one chart series,
// a real list that reports its changes (an ObservableCollection).
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace LiveCharts
{
    public interface IChartValues : IList, INotifyCollectionChanged
    {
    }

    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
        public ChartValues()
        {
        }

        public ChartValues(IEnumerable<T> collection)
            : base(collection)
        {
        }
    }
}

// Stand-in for LiveCharts.Wpf.Series, LineSeries and StackedAreaSeries: a series is an element that
// holds its title, values and brushes as dependency properties; it draws nothing.
using System.Windows;
using System.Windows.Media;
using LiveCharts;

namespace LiveCharts.Wpf
{
    /// <summary>
    /// Only Title, Values and Fill are kept here, while LiveCharts' Series also carries Stroke,
    /// StrokeThickness and other styling properties, which xaml cannot set on this stub.
    /// </summary>
    public abstract class Series : FrameworkElement, ISeries
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string), typeof(Series), new PropertyMetadata(null));

        public static readonly DependencyProperty ValuesProperty =
            DependencyProperty.Register(nameof(Values), typeof(IChartValues), typeof(Series), new PropertyMetadata(null));

        public static readonly DependencyProperty FillProperty =
            DependencyProperty.Register(nameof(Fill), typeof(Brush), typeof(Series), new PropertyMetadata(null));

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public IChartValues Values
        {
            get => (IChartValues)GetValue(ValuesProperty);
            set => SetValue(ValuesProperty, value);
        }

        public Brush Fill
        {
            get => (Brush)GetValue(FillProperty);
            set => SetValue(FillProperty, value);
        }
    }

    public class LineSeries : Series
    {
        public static readonly DependencyProperty PointGeometryProperty =
            DependencyProperty.Register(nameof(PointGeometry), typeof(Geometry), typeof(LineSeries), new PropertyMetadata(null));

        public Geometry PointGeometry
        {
            get => (Geometry)GetValue(PointGeometryProperty);
            set => SetValue(PointGeometryProperty, value);
        }
    }

    public class StackedAreaSeries : Series
    {
    }
}

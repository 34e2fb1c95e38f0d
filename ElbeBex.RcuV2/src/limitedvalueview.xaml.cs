/*
 * Code-behind for a WPF view that shows a nullable value and its lower and upper limits as
 * formatted text, alongside a slider, a statistics tooltip and a LiveCharts series collection. All
 * state lives in dependency properties. Most of them refresh the view through
 * PropertyChangedCallback, which calls InternalUpdateAll to recompute the visibility, text and
 * colour of the named elements. The constructor binds these properties two-way to the elements
 * named ToolTip and Slider, so an edit in either child writes back here at once.
 * InitializeComponent must run first because it creates every named element the rest of the code
 * touches.
 */
#region

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using LiveCharts;
using LiveCharts.Wpf;

#endregion

namespace ElbeBex.RcuV2
{
    /// <summary>
    /// Interaction logic for LimitedValueView.xaml
    /// </summary>
    public partial class LimitedValueView 
    {
		/// <summary>
		/// References to the three series built in the constructor, in their SeriesCollection
		/// order: value, max error, min error.
		/// </summary>
		private LineSeries _valueSeries;
	    private LineSeries _maxErrorSeries;
	    private LineSeries _minErrorSeries;

	    public LimitedValueView()
		{
			InitializeComponent();
			// Each view gets its own collection, and every series starts with an empty
			// ChartValues<double>. Setting PointGeometry to null draws plain lines with no point
			// markers. Both error series use the same alarm title.
			SeriesCollection = new SeriesCollection
			{
				(_valueSeries = new LineSeries() {Title = RS.LimitedValueView_Value, Values = new ChartValues<double>(), PointGeometry = null}),
				(_maxErrorSeries = new LineSeries() { Title = RS.LimitedValueView_Alarm, Values = new ChartValues<double>(), PointGeometry = null }),
				(_minErrorSeries = new LineSeries() { Title = RS.LimitedValueView_Alarm, Values = new ChartValues<double>(), PointGeometry = null })
			};
			// Default property values never raise change callbacks, so without this first refresh
			// the text blocks would keep their markup content. With the defaults, all three texts
			// read "?", the limit texts and slider are collapsed because IsControlEnabled is
			// false, and the value text is gray.
			InternalUpdateAll();

			// The path is built from each registered property name, so renaming a property here
			// keeps the binding in step. With TwoWay and PropertyChanged, a change made in the
			// tooltip is written back immediately, and for Min this in turn triggers
			// InternalUpdateAll.
			ToolTip.SetBinding(LimitedValueStatistic.MinProperty, new Binding() { Source = this, Path = new PropertyPath(MinProperty.Name), Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
			// ValueMin maps to the tooltip's MinValue property, and ValueMax maps to MaxValue
			// further down, so the names are swapped.
			ToolTip.SetBinding(LimitedValueStatistic.MinValueProperty, new Binding() { Source = this, Path = new PropertyPath(ValueMinProperty.Name), Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
			ToolTip.SetBinding(LimitedValueStatistic.FormatStringProperty, new Binding() { Source = this, Path = new PropertyPath(FormatStringProperty.Name), Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
			ToolTip.SetBinding(LimitedValueStatistic.MaxValueProperty, new Binding() { Source = this, Path = new PropertyPath(ValueMaxProperty.Name), Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
			ToolTip.SetBinding(LimitedValueStatistic.MaxProperty, new Binding() { Source = this, Path = new PropertyPath(MaxProperty.Name), Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
			ToolTip.SetBinding(LimitedValueStatistic.AvgProperty, new Binding() { Source = this, Path = new PropertyPath(AvgProperty.Name), Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
			ToolTip.SetBinding(LimitedValueStatistic.WarnPercentProperty, new Binding() { Source = this, Path = new PropertyPath(WarnPercentProperty.Name), Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

			// Unlike the tooltip, the slider also receives Value itself. A value the user drags in
			// is written back to Value and refreshes ValueTextBlock.
			Slider.SetBinding(LimitedValueSliderFast.ValueProperty, new Binding() { Source = this, Path = new PropertyPath(ValueProperty.Name), Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
			Slider.SetBinding(LimitedValueSliderFast.ValueMinProperty, new Binding() { Source = this, Path = new PropertyPath(ValueMinProperty.Name), Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
			Slider.SetBinding(LimitedValueSliderFast.ValueMaxProperty, new Binding() { Source = this, Path = new PropertyPath(ValueMaxProperty.Name), Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
			Slider.SetBinding(LimitedValueSliderFast.MinProperty, new Binding() { Source = this, Path = new PropertyPath(MinProperty.Name), Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
			Slider.SetBinding(LimitedValueSliderFast.MaxProperty, new Binding() { Source = this, Path = new PropertyPath(MaxProperty.Name), Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
			Slider.SetBinding(LimitedValueSliderFast.AvgProperty, new Binding() { Source = this, Path = new PropertyPath(AvgProperty.Name), Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
			Slider.SetBinding(LimitedValueSliderFast.WarnPercentProperty, new Binding() { Source = this, Path = new PropertyPath(WarnPercentProperty.Name), Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
		}

		/// <summary>
		/// Registered without a callback, so replacing the collection does not trigger a refresh of
		/// the text.
		/// </summary>
		public static readonly DependencyProperty SeriesCollectionProperty = DependencyProperty.Register("SeriesCollection", typeof (SeriesCollection), typeof (LimitedValueView), new PropertyMetadata(null));

		public SeriesCollection SeriesCollection
	    {
		    get { return (SeriesCollection)GetValue(SeriesCollectionProperty); }
		    set { SetValue(SeriesCollectionProperty, value); }
	    }


		/// <summary>
		/// Avg is not shown in this view's own text. It reaches the tooltip and slider only through
		/// the constructor bindings, but any change still triggers a full refresh.
		/// </summary>
		public static readonly DependencyProperty AvgProperty = DependencyProperty.Register("Avg", typeof(double?), typeof(LimitedValueView), new PropertyMetadata(null, PropertyChangedCallback));

		public double? Avg
		{
			get { return (double?)GetValue(AvgProperty); }
			set { SetValue(AvgProperty, value); }
		}

		/// <summary>
		/// Max, Min and Value refresh through ValuePropertyChangedCallback, which at present only
		/// forwards to the shared callback.
		/// </summary>
		public static readonly DependencyProperty MaxProperty = DependencyProperty.Register("Max", typeof (double?), typeof (LimitedValueView),
			new PropertyMetadata(null, ValuePropertyChangedCallback));

		public double? Max
		{
			get { return (double?)GetValue(MaxProperty); }
			set { SetValue(MaxProperty, value); }
		}

		public static readonly DependencyProperty MinProperty = DependencyProperty.Register("Min", typeof (double?), typeof (LimitedValueView),
			new PropertyMetadata(null, ValuePropertyChangedCallback));

		public double? Min
	    {
			get { return (double?)GetValue(MinProperty); }
		    set { SetValue(MinProperty, value); }
	    }

		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof (double?), typeof (LimitedValueView),
			new PropertyMetadata(null, ValuePropertyChangedCallback));

		public double? Value
	    {
			get { return (double?)GetValue(ValueProperty); }
		    set { SetValue(ValueProperty, value); }
	    }

		/// <summary>
		/// ValueMin and ValueMax have no change callback, so changing them does not update this
		/// view's text. They only flow to the children through bindings.
		/// </summary>
		public static readonly DependencyProperty ValueMinProperty = DependencyProperty.Register("ValueMin", typeof (double?), typeof (LimitedValueView),
			new PropertyMetadata(null));

		public double? ValueMin
	    {
			get { return (double?)GetValue(ValueMinProperty); }
		    set { SetValue(ValueMinProperty, value); }
	    }

		public static readonly DependencyProperty ValueMaxProperty = DependencyProperty.Register("ValueMax", typeof (double?), typeof (LimitedValueView),
			new PropertyMetadata(null));

		public double? ValueMax
		{
			get { return (double?)GetValue(ValueMaxProperty); }
			set { SetValue(ValueMaxProperty, value); }
		}

		/// <summary>
		/// This custom numeric format is applied to Value, Min and Max using the current culture.
		/// For example, 3.14159 gives "+03.14" and 7 gives "+07.00", with the decimal separator
		/// depending on the culture.
		/// </summary>
		public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register("FormatString", typeof (string), typeof (LimitedValueView),
			new PropertyMetadata("+00.00", PropertyChangedCallback));

		public string FormatString
	    {
			get { return (string)GetValue(FormatStringProperty); }
		    set { SetValue(FormatStringProperty, value); }
	    }

		/// <summary>
		/// Text shown in place of any of the three numbers while it is null.
		/// </summary>
		public static readonly DependencyProperty NotNumberStringProperty = DependencyProperty.Register("NotNumberString", typeof (string), typeof (LimitedValueView),
			new PropertyMetadata("?", PropertyChangedCallback));

	    public string NotNumberString
	    {
		    get { return (string) GetValue(NotNumberStringProperty); }
		    set { SetValue(NotNumberStringProperty, value); }
	    }

	    /// <summary>
	    /// Default 0.75. The view itself never reads it; it is only passed on to the tooltip and
	    /// slider.
	    /// </summary>
	    public static readonly DependencyProperty WarnPercentProperty = DependencyProperty.Register("WarnPercent", typeof(double), typeof(LimitedValueView),
		    new PropertyMetadata(0.75, PropertyChangedCallback));

		public double WarnPercent
		{
			get { return (double)GetValue(WarnPercentProperty); }
			set { SetValue(WarnPercentProperty, value); }
		}

		/// <summary>
		/// The limit texts appear only while both this flag and IsControlEnabled are true.
		/// </summary>
		public static readonly DependencyProperty IsLimitTextVisibleProperty = DependencyProperty.Register("IsLimitTextVisible", typeof (bool), typeof (LimitedValueView),
			new PropertyMetadata(true, PropertyChangedCallback));

	    public bool IsLimitTextVisible
	    {
		    get { return (bool)GetValue(IsLimitTextVisibleProperty); }
		    set { SetValue(IsLimitTextVisibleProperty, value); }
	    }

	    public static readonly DependencyProperty IsValueTextVisibleProperty = DependencyProperty.Register("IsValueTextVisible", typeof (bool), typeof (LimitedValueView),
		    new PropertyMetadata(true, PropertyChangedCallback));

	    public bool IsValueTextVisible
	    {
		    get { return (bool)GetValue(IsValueTextVisibleProperty); }
		    set { SetValue(IsValueTextVisibleProperty, value); }
	    }

	    /// <summary>
	    /// Like the limit texts, the slider is also gated by IsControlEnabled.
	    /// </summary>
	    public static readonly DependencyProperty IsSliderVisibleProperty = DependencyProperty.Register("IsSliderVisible", typeof(bool), typeof(LimitedValueView),
		    new PropertyMetadata(true, PropertyChangedCallback));

	    public bool IsSliderVisible
	    {
		    get { return (bool)GetValue(IsSliderVisibleProperty); }
		    set { SetValue(IsSliderVisibleProperty, value); }
	    }

	    /// <summary>
	    /// Defaults to false, which hides the limit texts and slider and grays the value text even
	    /// when their own visibility flags are true.
	    /// </summary>
	    public static readonly DependencyProperty IsControlEnabledProperty = DependencyProperty.Register("IsControlEnabled", typeof (bool), typeof (LimitedValueView),
		    new PropertyMetadata(false, PropertyChangedCallback));

	    public bool IsControlEnabled
	    {
		    get { return (bool)GetValue(IsControlEnabledProperty); }
		    set { SetValue(IsControlEnabledProperty, value); }
	    }

	    /// <summary>
	    /// This shared callback serves every property registered with a callback. The cast holds
	    /// because each such property is registered with LimitedValueView as its owner.
	    /// </summary>
	    static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
	    {
		    var view = (LimitedValueView) dependencyObject;
		    view.InternalUpdateAll();
	    }

	    static void ValuePropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
	    {
			PropertyChangedCallback(dependencyObject, e);
	    }

	    /// <summary>
	    /// Recomputes every visual state from the current property values without reading any
	    /// previous state. Because of this, calling it repeatedly or in any order gives the same
	    /// result.
	    /// </summary>
	    private void InternalUpdateAll()
		{
			// The chained assignment gives both limit texts the same visibility, so they can never
			// differ.
			MinTextBlock.Visibility = MaxTextBlock.Visibility = IsLimitTextVisible && IsControlEnabled ? Visibility.Visible : Visibility.Collapsed;
			// Value text visibility ignores IsControlEnabled; a disabled view still shows the
			// value, only in gray.
			ValueTextBlock.Visibility = IsValueTextVisible ? Visibility.Visible : Visibility.Collapsed;
			Slider.Visibility = IsSliderVisible && IsControlEnabled ? Visibility.Visible : Visibility.Collapsed;
			// A null value skips ToString and falls back to NotNumberString. For example, Value
			// null shows "?", while Value 5 shows "+05.00".
			ValueTextBlock.Text = Value?.ToString(FormatString) ?? NotNumberString;
			MinTextBlock.Text = Min?.ToString(FormatString) ?? NotNumberString;
			MaxTextBlock.Text = Max?.ToString(FormatString) ?? NotNumberString;
			// Gray marks a disabled view. The colour is reset on every refresh, so it follows
			// IsControlEnabled both ways.
			ValueTextBlock.Foreground = IsControlEnabled ? Brushes.Black : Brushes.Gray;
	    }
    }
}

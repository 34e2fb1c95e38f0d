/*
 * A user control that turns a set of nullable statistics into text: the Min and Max values,
 * warning thresholds derived from them, and a separate MinValue/MaxValue pair. Every property is
 * registered with AffectsRender, so any change invalidates rendering. The next OnRender pass then
 * rewrites all six text elements from the current values. A missing input yields NotNumberString
 * in place of a number, and every number is formatted with FormatString.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ElbeBex.RcuV2
{
  /// <summary>
  /// Interaction logic for LimitedValueStatistic.xaml
  /// </summary>
  public partial class LimitedValueStatistic : UserControl
  {
    public LimitedValueStatistic()
    {
      InitializeComponent();
    }

    /// <summary>
    /// The texts are refreshed during rendering instead of in change callbacks; each group below
    /// checks only its own inputs, so a null in one group leaves the other groups formatted.
    /// </summary>
    protected override void OnRender(DrawingContext drawingContext)
    {
      // Each error text needs only its own bound; the warning texts below need all four inputs.
      MinErrorText.Text = Min == null ? NotNumberString : Min.Value.ToString(FormatString);
      MaxErrorText.Text = Max == null ? NotNumberString : Max.Value.ToString(FormatString);

      // Each threshold sits WarnPercent of the way from its extreme toward Avg, and Math.Abs keeps
      // the distance positive. Example: Min 10, Avg 20, Max 40 and WarnPercent 25 give 10 +
      // 10*25/100 = 12.5 and 40 - 20*25/100 = 35, shown as "12.5" and "35.0".
      if (Min != null && Avg != null && Max != null && WarnPercent != null)
      {
        MinWarnText.Text = (Min.Value + Math.Abs(Avg.Value - Min.Value) * WarnPercent.Value / 100).ToString(FormatString);
        MaxWarnText.Text = (Max.Value - Math.Abs(Max.Value - Avg.Value) * WarnPercent.Value / 100).ToString(FormatString);
      }
      else
      {
        MinWarnText.Text = NotNumberString;
        MaxWarnText.Text = NotNumberString;
      }

      // Both bounds are required; if either is null, both texts show NotNumberString.
      if (MinValue != null && MaxValue != null)
      {
        MinValueText.Text = MinValue.Value.ToString(FormatString);
        MaxValueText.Text = MaxValue.Value.ToString(FormatString);
      }
      else
      {
        MinValueText.Text = NotNumberString;
        MaxValueText.Text = NotNumberString;
      }

      base.OnRender(drawingContext);
    }


    public double? Min
    {
      get { return (double?)GetValue(MinProperty); }
      set { SetValue(MinProperty, value); }
    }

    public double? Max
    {
      get { return (double?)GetValue(MaxProperty); }
      set { SetValue(MaxProperty, value); }
    }

    public double? Avg
    {
      get { return (double?)GetValue(AvgProperty); }
      set { SetValue(AvgProperty, value); }
    }

    public double? MinValue
    {
      get { return (double?)GetValue(MinValueProperty); }
      set { SetValue(MinValueProperty, value); }
    }

    public double? MaxValue
    {
      get { return (double?)GetValue(MaxValueProperty); }
      set { SetValue(MaxValueProperty, value); }
    }

    public double? WarnPercent
    {
      get { return (double?)GetValue(WarnPercentProperty); }
      set { SetValue(WarnPercentProperty, value); }
    }

    /// <summary>
    /// With these null defaults, each text shows NotNumberString ("?" unless set) until values
    /// arrive.
    /// </summary>
    public static readonly DependencyProperty MinProperty = DependencyProperty.Register("Min", typeof(double?), typeof(LimitedValueStatistic), new FrameworkPropertyMetadata((double?)null, FrameworkPropertyMetadataOptions.AffectsRender));
    public static readonly DependencyProperty MaxProperty = DependencyProperty.Register("Max", typeof(double?), typeof(LimitedValueStatistic), new FrameworkPropertyMetadata((double?)null, FrameworkPropertyMetadataOptions.AffectsRender));
    public static readonly DependencyProperty AvgProperty = DependencyProperty.Register("Avg", typeof(double?), typeof(LimitedValueStatistic), new FrameworkPropertyMetadata((double?)null, FrameworkPropertyMetadataOptions.AffectsRender));
    public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(double?), typeof(LimitedValueStatistic), new FrameworkPropertyMetadata((double?)null, FrameworkPropertyMetadataOptions.AffectsRender));
    public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(double?), typeof(LimitedValueStatistic), new FrameworkPropertyMetadata((double?)null, FrameworkPropertyMetadataOptions.AffectsRender));
    public static readonly DependencyProperty WarnPercentProperty = DependencyProperty.Register("WarnPercent", typeof(double?), typeof(LimitedValueStatistic), new FrameworkPropertyMetadata((double?)null, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty NotNumberStringProperty = DependencyProperty.Register("NotNumberString", typeof(string), typeof(LimitedValueStatistic), new FrameworkPropertyMetadata("?", FrameworkPropertyMetadataOptions.AffectsRender));

    public string NotNumberString
    {
      get { return (string)GetValue(NotNumberStringProperty); }
      set { SetValue(NotNumberStringProperty, value); }
    }

    /// <summary>
    /// "0.0" rounds to one decimal place: 12.345 shows as "12.3".
    /// </summary>
    public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register("FormatString", typeof(string), typeof(LimitedValueStatistic), new FrameworkPropertyMetadata("0.0", FrameworkPropertyMetadataOptions.AffectsRender));

    public string FormatString
    {
      get { return (string)GetValue(FormatStringProperty); }
      set { SetValue(FormatStringProperty, value); }
    }
  }
}

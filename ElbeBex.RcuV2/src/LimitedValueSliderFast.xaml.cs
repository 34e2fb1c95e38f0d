/*
 * Draws a horizontal gauge for one value against its limits: a filled pointer that grows out from
 * the centre toward the position of Value, and two vertical ticks at the inner edges of the outer
 * error zones. The width is split symmetrically. At each end is an error band of
 * ActualWidth/2*ErrorMargin for values beyond Min or Max, then a warning band, then a normal band,
 * and the normal bands meet at the centre, where Avg sits. GetPositionByValue maps Value into that
 * layout and picks a brush, DrawSlider builds the pointer shape, and the tick pens are chosen from
 * ValueMin and ValueMax. Every dependency property except SliderPen is registered with
 * AffectsRender, so changing one reruns OnRender.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace ElbeBex.RcuV2
{

    /// <summary>
    /// Логика взаимодействия для LimitedValueSliderFast.xaml
    /// </summary>
    public partial class LimitedValueSliderFast
    {
        public LimitedValueSliderFast()
        {
            InitializeComponent();
            // Sets a local SliderPen of zero thickness, replacing the null metadata default, so
            // the pointer's look rests on its fill brush. SliderPen has no AffectsRender flag, so
            // assigning it later does not by itself trigger a redraw.
            this.SliderPen = new Pen(new SolidColorBrush(Color.FromRgb(200, 010, 020)), 00);
        }

        /// <summary>
        /// The base class renders first, so the gauge marks drawn afterwards appear on top of its
        /// output.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            InternalOnRender(drawingContext);
        }

        public Pen SliderPen
        {
            get { return (Pen)this.GetValue(SliderPenProperty); }
            set { this.SetValue(SliderPenProperty, value); }
        }

        /// <summary>
        /// Draws the pointer only when Value is set and can be placed, then always draws both
        /// ticks. A missing input gives a gray UnknownPen tick rather than no tick.
        /// </summary>
        private void InternalOnRender(DrawingContext drawingContext)
        {
            if (this.Value.HasValue)
            {
                double val;
                Brush brush;
                if (this.GetPositionByValue(drawingContext, this.Value.Value, out val, out brush))
                {
                    this.DrawSlider(drawingContext, val, brush);
                }
            }

            // X of the left tick, at the inner edge of the left error zone. Example: a width of
            // 200 and ErrorMargin 0.3 give 30.
            var half = this.ActualWidth / 2 * ErrorMargin;

            if (this.ValueMin.HasValue
              && this.Min.HasValue
              && this.Avg.HasValue)
            {
                // Left tick colour: at or below Min is error, within the warning band above Min is
                // warning, and anything else is gray. WarnPercent is nullable; if it is null, the
                // lifted arithmetic yields null, the comparison is false, and the tick falls to
                // UnknownPen.
                if (this.ValueMin <= this.Min)
                {
                    DrawValueTick(
                        drawingContext,
                        half,
                        ErrorPen);
                }
                else if (this.ValueMin <= this.Min.Value + Math.Abs(this.Avg.Value - this.Min.Value) * this.WarnPercent / 100)
                {
                    DrawValueTick(
                        drawingContext,
                        half,
                        WarninPen);
                }
                else
                {
                    DrawValueTick(
                        drawingContext,
                        half,
                        UnknownPen);
                }
            }
            else
            {
                DrawValueTick(
                        drawingContext,
                        half,
                        UnknownPen);
            }
            
            // X of the right tick, mirrored from the left: 200 - 30 = 170 in the example above.
            var tickLeft = this.ActualWidth - half;
            
            if (this.ValueMax.HasValue
                && this.Max.HasValue
                && this.Avg.HasValue)
            {
                // Mirror of the left-tick rule, testing ValueMax against Max and the warning band
                // just below Max.
                if (this.ValueMax >= this.Max)
                {
                    DrawValueTick(
                    drawingContext,
                    tickLeft,
                    ErrorPen);
                }
                else if (this.ValueMax >= this.Max.Value - Math.Abs(this.Max.Value - this.Avg.Value) * this.WarnPercent / 100)
                {
                    DrawValueTick(
                        drawingContext,
                        tickLeft,
                        WarninPen);
                }
                else
                {
                    DrawValueTick(
                        drawingContext,
                        tickLeft,
                        UnknownPen);
                }
            }
            else
            {
                DrawValueTick(
                        drawingContext,
                        tickLeft,
                        UnknownPen);
            }
        }

        /// <summary>
        /// Draws a full-height vertical line at x = left.
        /// </summary>
        private void DrawValueTick(DrawingContext drawingContext, double left, Pen pen)
        {
            drawingContext.DrawLine(pen, new Point(left, 0), new Point(left, this.ActualHeight));
        }

        /// <summary>
        /// Maps a value to an X position and a fill brush, returning false when Min, Max, Avg or
        /// WarnPercent is unset. From left to right the layout is error zone, warning band, normal
        /// band, centre at Avg, then the mirror image. Each band is filled linearly between its own
        /// value bounds, so equal value steps do not give equal pixel steps across bands.
        /// </summary>
        private bool GetPositionByValue(DrawingContext drawingContext, double value, out double position, out Brush brush)
        {
            position = 0;
            brush = null;
            if (!this.Max.HasValue
                || !this.Min.HasValue
                || !this.Avg.HasValue
                || !this.WarnPercent.HasValue)
            {
                return false;
            }

            var half = this.ActualWidth / 2 * ErrorMargin;
            var avg = this.Avg.Value;
            var min = this.Min.Value;
            var max = this.Max.Value;
            // Distances from Avg to each limit. The warning and error bounds are percentages of
            // the gap on their own side, so an asymmetric range gives asymmetric value bands,
            // while the pixel bands stay symmetric.
            var holeLeft = Math.Abs(this.Avg.Value - this.Min.Value);
            var holeRigth = Math.Abs(this.Max.Value - this.Avg.Value);

            // Worked example used below: Min 10, Avg 20, Max 40, WarnPercent 20 and ErrorPercent
            // 30 give warnMin 12, warnMax 36, errorMin 7 and errorMax 46.
            var warnMin = this.Min.Value + holeLeft * (this.WarnPercent.Value / 100.0);
            var warnMax = this.Max.Value - holeRigth * (this.WarnPercent.Value / 100.0);

            var errorMin = this.Min.Value - holeLeft * (this.ErrorPercent / 100.0);
            var errorMax = this.Max.Value + holeRigth * (this.ErrorPercent / 100.0);

            // With a width of 200 and ErrorMargin 0.3, half is 30 and half2 is 100, the centre.
            var fullwith = this.ActualWidth;
            var half2 = fullwith / 2;

            // Values at or beyond the error bounds are clamped to the control's edges with the
            // error brush.
            if (value <= errorMin)
            {
                position = 0;
                brush = this.ErrorBrush;
                return true;
            }

            if (value >= errorMax)
            {
                position = this.ActualWidth;
                brush = this.ErrorBrush;
                return true;
            }
            
            if (value < min)
            {
                // The left error zone fills 0..half. A value of 8.5 is 1.5 of the 3 units below
                // Min, so 30 - 30*1.5/3 = 15.
                var position1 = half - (half * Math.Abs(min - value) / Math.Abs(min - errorMin));
                position = position1;
                brush = this.ErrorBrush;
                return true;
            }

            if (value > max)
            {
                // The right error zone fills width-half..width: a value of 43 gives 170 + 30*3/6 =
                // 185.
                var position1 = fullwith - half + (half * Math.Abs(max - value) / Math.Abs(max - errorMax));
                position = position1;
                brush = this.ErrorBrush;
                return true;
            }

            if (value < warnMin)
            {
                // The warning band takes WarnPercent of the space between the error zone and the
                // centre: (100 - 30) * 20 / 100 = 14, so it spans 30..44. A value of 11 gives 30 +
                // 14 - 14*1/2 = 37.
                var partWith = (half2 - half) * this.WarnPercent.Value / 100.0;
                var position1 = half + partWith - partWith * Math.Abs(warnMin - value) / Math.Abs(warnMin - min);
                position = position1;
                brush = this.WarningBrush;
                return true;
            }

            if (value > warnMax)
            {
                // The right warning band spans 156..170 in the example; a value of 38 gives 200 -
                // 30 - 14 + 14*2/4 = 163.
                var partWith = (half2 - half) * this.WarnPercent.Value / 100.0;
                var position1 = fullwith - half - partWith + (partWith * Math.Abs(value - warnMax) / Math.Abs(max - warnMax));
                position = position1;
                brush = this.WarningBrush;
                return true;
            }

            if (value <= avg)
            {
                // The normal band takes the rest of the half: 100 - 30 - 14 = 56, spanning
                // 44..100. A value of 16 gives 30 + 14 + 56 - 56*4/8 = 72, and a value equal to
                // Avg lands on the centre at 100.
                var partWith = (half2 - half) * this.WarnPercent.Value / 100.0;
                var partWith2 = half2 - half - partWith;
                var position1 = half + partWith + partWith2 - partWith2 * Math.Abs(avg - value) / Math.Abs(avg - warnMin);
                position = position1;
                brush = this.NormalBrush;
                return true;
            }

            if (value > avg)
            {
                var partWith = (half2 - half) * this.WarnPercent.Value / 100.0;
                var partWith22 = half2 - half - partWith;
                // The right normal band spans 100..156: a value of 28 gives 100 + 56*8/16 = 128.
                var position1 = half + partWith + partWith22 + (partWith22 * Math.Abs(value - avg) / Math.Abs(warnMax - avg));
                position = position1;
                brush = this.NormalBrush;
                return true;
            }
            // Reached only when none of the comparisons above holds, as when the value or Avg is
            // NaN; the pointer is then not drawn.
            return false;
        }

        /// <summary>
        /// Builds a filled pointer from the vertical centre line to x = left, ending in a 10-pixel
        /// arrow tip, and draws it with the chosen brush. When left is within 10 pixels of the
        /// centre, a plain 10-pixel triangle pointing to that side is drawn instead. A left exactly
        /// at the centre takes the else branch and points left.
        /// </summary>
        private void DrawSlider(DrawingContext drawingContext, double left, Brush brush)
        {
            double middle = this.ActualWidth / 2;
            double fullHorizontalSize = this.ActualWidth;
            double fullVerticakSize = this.ActualHeight;

            // Figures are opened as filled and closed, and the LineTo segments pass isStroked
            // false, so the brush fill carries the shape.
            var result = new StreamGeometry { FillRule = FillRule.EvenOdd };

            if (left > middle)
            {
                if (left - middle > 10)
                {
                    using (StreamGeometryContext context = result.Open())
                    {
                        // Right-pointing bar: the top and bottom of the centre line, then the base
                        // of the tip at left - 10, with the tip at mid-height on left.
                        context.BeginFigure(new Point(fullHorizontalSize / 2, 0), true, true);
                        context.LineTo(new Point(fullHorizontalSize / 2, fullVerticakSize), false, false);
                        context.LineTo(new Point(left - 10, fullVerticakSize), false, false);
                        context.LineTo(new Point(left, fullVerticakSize / 2), false, false);
                        context.LineTo(new Point(left - 10, 0), false, false);
                    }
                }
                else
                {
                    using (StreamGeometryContext context = result.Open())
                    {
                        context.BeginFigure(new Point(fullHorizontalSize / 2, 0), true, true);
                        context.LineTo(new Point(fullHorizontalSize / 2 + 10, fullVerticakSize / 2), false, false);
                        context.LineTo(new Point(fullHorizontalSize / 2, fullVerticakSize), false, false);
                    }
                }
            }
            else
            {
                if (middle - left > 10)
                {
                    using (StreamGeometryContext context = result.Open())
                    {
                        // Left-pointing bar, mirrored: the tip is at left, the tip base at left +
                        // 10, and the back edge on the centre line.
                        context.BeginFigure(new Point(left, fullVerticakSize / 2), true, true);
                        context.LineTo(new Point(left + 10, 0), false, false);
                        context.LineTo(new Point(fullHorizontalSize / 2, 0), false, false);
                        context.LineTo(new Point(fullHorizontalSize / 2, fullVerticakSize), false, false);
                        context.LineTo(new Point(left + 10, fullVerticakSize), false, false);
                    }
                }
                else
                {
                    using (StreamGeometryContext context = result.Open())
                    {
                        context.BeginFigure(new Point(fullHorizontalSize / 2, 0), true, true);
                        context.LineTo(new Point(fullHorizontalSize / 2 - 10, fullVerticakSize / 2), false, false);
                        context.LineTo(new Point(fullHorizontalSize / 2, fullVerticakSize), false, false);
                    }
                }
            }

            // Freezing makes the geometry unmodifiable, so WPF can render it without tracking
            // changes.
            result.Freeze();
            drawingContext.DrawGeometry(brush, SliderPen, result);
        }

        /// <summary>
        /// Fraction of each half of the width given to the outer error zone; the default is 0.3.
        /// </summary>
        public double ErrorMargin
        {
            get { return (double)this.GetValue(ErrorMarginProperty); }
            set { this.SetValue(ErrorMarginProperty, value); }
        }

        public Pen ErrorPen
        {
            get { return (Pen)this.GetValue(ErrorPenProperty); }
            set { this.SetValue(ErrorPenProperty, value); }
        }

        public Brush ErrorBrush
        {
            get { return (Brush)this.GetValue(ErrorBrushProperty); }
            set { this.SetValue(ErrorBrushProperty, value); }
        }

        public Pen WarninPen
        {
            get { return (Pen)this.GetValue(WarninPenProperty); }
            set { this.SetValue(WarninPenProperty, value); }
        }

        public Brush WarningBrush
        {
            get { return (Brush)this.GetValue(WarningBrushProperty); }
            set { this.SetValue(WarningBrushProperty, value); }
        }

        public Brush NormalBrush
        {
            get { return (Brush)this.GetValue(NormalBrushProperty); }
            set { this.SetValue(NormalBrushProperty, value); }
        }

        public Pen UnknownPen
        {
            get { return (Pen)this.GetValue(UnknownPenProperty); }
            set { this.SetValue(UnknownPenProperty, value); }
        }

        public double? Min
        {
            get { return (double?)this.GetValue(MinProperty); }
            set { this.SetValue(MinProperty, value); }
        }

        public double? Max
        {
            get { return (double?)this.GetValue(MaxProperty); }
            set { this.SetValue(MaxProperty, value); }
        }

        public double? Avg
        {
            get { return (double?)this.GetValue(AvgProperty); }
            set { this.SetValue(AvgProperty, value); }
        }

        /// <summary>
        /// Drives the pointer; ValueMin and ValueMax below drive only the two ticks.
        /// </summary>
        public double? Value
        {
            get { return (double?)this.GetValue(ValueProperty); }
            set { this.SetValue(ValueProperty, value); }
        }

        public double? ValueMin
        {
            get { return (double?)this.GetValue(ValueMinProperty); }
            set { this.SetValue(ValueMinProperty, value); }
        }

        public double? ValueMax
        {
            get { return (double?)this.GetValue(ValueMaxProperty); }
            set { this.SetValue(ValueMaxProperty, value); }
        }

        /// <summary>
        /// Nullable here: the pointer needs it set, while the tick rule treats null as unknown.
        /// </summary>
        public double? WarnPercent
        {
            get { return (double?)this.GetValue(WarnPercentProperty); }
            set { this.SetValue(WarnPercentProperty, value); }
        }

        /// <summary>
        /// How far beyond Min and Max the value is clamped to an edge, as a percentage of the gap
        /// to Avg; the default is 30.
        /// </summary>
        public double ErrorPercent
        {
            get { return (double)this.GetValue(ErrorPercentProperty); }
            set { this.SetValue(ErrorPercentProperty, value); }
        }

        #region Dependency properties
        /// <summary>
        /// Plain PropertyMetadata with no AffectsRender flag, unlike every property registered
        /// after it.
        /// </summary>
        public static readonly DependencyProperty SliderPenProperty =
            DependencyProperty.Register(nameof(SliderPen),
                                        typeof(Pen),
                                        typeof(LimitedValueSliderFast),
                                        new PropertyMetadata(null));

        public static readonly DependencyProperty ErrorMarginProperty =
            DependencyProperty.Register(nameof(ErrorMargin),
                                        typeof(double),
                                        typeof(LimitedValueSliderFast),
                                        new FrameworkPropertyMetadata(0.3, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Default pens are single instances held in the metadata, so every control that does not
        /// set its own pen shares them.
        /// </summary>
        public static readonly DependencyProperty ErrorPenProperty =
            DependencyProperty.Register(nameof(ErrorPen),
                                        typeof(Pen),
                                        typeof(LimitedValueSliderFast),
                                        new FrameworkPropertyMetadata(new Pen(Brushes.Red, 1)
                                                                          {
                                                                              DashStyle = DashStyles.Dash
                                                                          }, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ErrorBrushProperty =
            DependencyProperty.Register(nameof(ErrorBrush),
                                        typeof(Brush),
                                        typeof(LimitedValueSliderFast),
                                        new FrameworkPropertyMetadata(Brushes.LightCoral, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty WarninPenProperty =
            DependencyProperty.Register(nameof(WarninPen),
                                        typeof(Pen),
                                        typeof(LimitedValueSliderFast),
                                        new FrameworkPropertyMetadata(new Pen(Brushes.Orange, 1)
                                                                          {
                                                                              DashStyle = DashStyles.Dash
                                                                          }, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty WarningBrushProperty =
            DependencyProperty.Register(nameof(WarningBrush),
                                        typeof(Brush),
                                        typeof(LimitedValueSliderFast),
                                        new FrameworkPropertyMetadata(Brushes.Orange, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty NormalBrushProperty =
            DependencyProperty.Register(nameof(NormalBrush),
                                        typeof(Brush),
                                        typeof(LimitedValueSliderFast),
                                        new FrameworkPropertyMetadata(Brushes.LightGreen, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty UnknownPenProperty =
            DependencyProperty.Register(nameof(UnknownPen),
                                        typeof(Pen),
                                        typeof(LimitedValueSliderFast),
                                        new FrameworkPropertyMetadata(new Pen(Brushes.Gray, 1)
                                                                          {
                                                                              DashStyle = DashStyles.Dash
                                                                          }, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty MinProperty =
            DependencyProperty.Register(nameof(Min),
                                        typeof(double?),
                                        typeof(LimitedValueSliderFast),
                                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty MaxProperty =
            DependencyProperty.Register(nameof(Max),
                                        typeof(double?),
                                        typeof(LimitedValueSliderFast),
                                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty AvgProperty =
            DependencyProperty.Register(nameof(Avg),
                                        typeof(double?),
                                        typeof(LimitedValueSliderFast),
                                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value),
                                        typeof(double?),
                                        typeof(LimitedValueSliderFast),
                                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ValueMinProperty =
            DependencyProperty.Register(nameof(ValueMin),
                                        typeof(double?),
                                        typeof(LimitedValueSliderFast),
                                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ValueMaxProperty =
            DependencyProperty.Register(nameof(ValueMax),
                                        typeof(double?),
                                        typeof(LimitedValueSliderFast),
                                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty WarnPercentProperty =
            DependencyProperty.Register(nameof(WarnPercent),
                                        typeof(double?),
                                        typeof(LimitedValueSliderFast),
                                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ErrorPercentProperty =
            DependencyProperty.Register(nameof(ErrorPercent),
                                        typeof(double),
                                        typeof(LimitedValueSliderFast),
                                        new FrameworkPropertyMetadata(30.0, FrameworkPropertyMetadataOptions.AffectsRender));
        #endregion
    }
}

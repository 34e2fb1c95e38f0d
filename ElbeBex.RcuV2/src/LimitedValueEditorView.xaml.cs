/*
 * Code-behind for a range editor that keeps absolute bounds Min and Max, a centre Avg, and the
 * offsets DeltaMin and DeltaMax consistent through dependency-property callbacks. A change to Avg
 * or to a delta recomputes Min and Max, and a change to Min or Max recomputes the deltas. The
 * shared _internalChange flag stops these callbacks from firing each other while one of them
 * writes. Text-box bindings are built in code so that FormatString can act as their StringFormat,
 * and they are rebuilt whenever it changes. The code also clamps the warning percent, toggles
 * parts of the view visible or hidden, shows Value as a label and can move the centre to Value
 * while keeping the deltas.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace ElbeBex.RcuV2
{
    /// <summary>
    /// Логика взаимодействия для LimitedValueEditorView.xaml
    /// </summary>
    public partial class LimitedValueEditorView
    {
        public LimitedValueEditorView()
        {
            InitializeComponent();
            // A property-changed callback does not fire for a default value, so the bindings are
            // created here explicitly; without this call the text boxes would never be bound.
            FormatStringChanged();
            SetCenterPoint.Click += SetCenterPoint_Click;
        }

       

        /// <summary>
        /// The deltas are read before Avg changes and written back afterwards, so the range keeps
        /// its width around the new centre. Example: with Avg 10, DeltaMin 2, DeltaMax 3 and Value
        /// 12, the range becomes Min 10 and Max 15. If Value is null, Min and Max are cleared.
        /// </summary>
        private void SetCenterPoint_Click(object sender, RoutedEventArgs e)
        {
            var deltaMax = DeltaMax;
            var deltaMin = DeltaMin;
            Avg = Value;
            DeltaMin = deltaMin;
            DeltaMax = deltaMax;
        }

        #region FormatString
        public string FormatString
        {
            get { return (string) GetValue(FormatStringProperty); }
            set { SetValue(FormatStringProperty, value); }
        }

        public static readonly DependencyProperty FormatStringProperty =
            DependencyProperty.Register("FormatString", typeof (string), typeof (LimitedValueEditorView), new PropertyMetadata(default(string),FormatStringChanged));

        private static void FormatStringChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LimitedValueEditorView) d).FormatStringChanged();
        }

        /// <summary>
        /// A binding's StringFormat cannot be changed once the binding is in use, so each text box
        /// gets a new binding carrying the current format.
        /// </summary>
        private void FormatStringChanged()
        {
            BindingOperations.ClearBinding(MinTextBox,TextBox.TextProperty);
            MinTextBox.SetBinding(TextBox.TextProperty, new Binding
            {
                Source = this,
                Path = new PropertyPath(MinProperty.Name),
                Mode = BindingMode.TwoWay,
                StringFormat = FormatString,
                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
            });

            BindingOperations.ClearBinding(MaxTextBox, TextBox.TextProperty);
            MaxTextBox.SetBinding(TextBox.TextProperty, new Binding
            {
                Source = this,
                Path = new PropertyPath(MaxProperty.Name),
                Mode = BindingMode.TwoWay,
                StringFormat = FormatString,
                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
            });

            BindingOperations.ClearBinding(AvgTextBox, TextBox.TextProperty);
            AvgTextBox.SetBinding(TextBox.TextProperty, new Binding
            {
                Source = this,
                Path = new PropertyPath(AvgProperty.Name),
                Mode = BindingMode.TwoWay,
                StringFormat = FormatString,
                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
            });

            BindingOperations.ClearBinding(MinDeltaTextBox,TextBox.TextProperty);
            MinDeltaTextBox.SetBinding(TextBox.TextProperty, new Binding
            {
                Source = this,
                Path = new PropertyPath(DeltaMinProperty.Name),
                Mode = BindingMode.TwoWay,
                StringFormat = FormatString,
                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
            });
            BindingOperations.ClearBinding(MaxDeltaTextBox, TextBox.TextProperty);
            MaxDeltaTextBox.SetBinding(TextBox.TextProperty, new Binding
            {
                Source = this,
                Path = new PropertyPath(DeltaMaxProperty.Name),
                Mode = BindingMode.TwoWay,
                StringFormat = FormatString,
                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
            });

           
            // The two warning boxes bind to the same integer without a format, and they update on
            // every keystroke, so typing in one immediately updates the other.
            BindingOperations.ClearBinding(WarnLeftTextBox, TextBox.TextProperty);
            WarnLeftTextBox.SetBinding(TextBox.TextProperty, new Binding
            {
                Source = this,
                Path = new PropertyPath(WarnPercentProperty.Name),
                Mode = BindingMode.TwoWay,

                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            BindingOperations.ClearBinding(WarnRightTextBox, TextBox.TextProperty);
            WarnRightTextBox.SetBinding(TextBox.TextProperty, new Binding
            {
                Source = this,
                Path = new PropertyPath(WarnPercentProperty.Name),
                Mode = BindingMode.TwoWay,

                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
        }
        #endregion

        #region Value
        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Each change refreshes the value label through ValueChanged.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double?), typeof(LimitedValueEditorView), new PropertyMetadata(default(double?),ValueChanged));
        #endregion

        #region WarnPercent
        public int WarnPercent
        {
            get { return (int)GetValue(WarnPercentProperty); }
            set { SetValue(WarnPercentProperty, value); }
        }

        /// <summary>
        /// The default is 0; the callback keeps the value within 0..100.
        /// </summary>
        public static readonly DependencyProperty WarnPercentProperty =
            DependencyProperty.Register("WarnPercent", typeof(int), typeof(LimitedValueEditorView), new PropertyMetadata(0, UpdateWarnLabel));

        private static void UpdateWarnLabel(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LimitedValueEditorView)d).UpdateWarnLabel();
        }

        /// <summary>
        /// Writing the clamped value re-enters this callback once with an in-range value, which
        /// then changes nothing. Example: 150 becomes 100, and -5 becomes 0.
        /// </summary>
        private void UpdateWarnLabel()
        {
            if (WarnPercent > 100)
                WarnPercent = 100;
            else if (WarnPercent < 0)
                WarnPercent = 0;
        }
        #endregion

        #region Min
        public double? Min
        {
            get { return (double?)GetValue(MinProperty); }
            set { SetValue(MinProperty, value); }
        }

        /// <summary>
        /// Min and Max both route to UpdateDelta, so editing either bound recomputes the offsets
        /// from Avg.
        /// </summary>
        public static readonly DependencyProperty MinProperty =
            DependencyProperty.Register("Min", typeof(double?), typeof(LimitedValueEditorView), new PropertyMetadata(null, UpdateDelta));
        #endregion

        #region Avg
        public double? Avg
        {
            get { return (double?)GetValue(AvgProperty); }
            set { SetValue(AvgProperty, value); }
        }

        /// <summary>
        /// Avg routes to UpdateAvg, which moves the bounds or derives the deltas.
        /// </summary>
        public static readonly DependencyProperty AvgProperty =
            DependencyProperty.Register("Avg", typeof(double?), typeof(LimitedValueEditorView), new PropertyMetadata(null, UpdateAvg));
        #endregion

        #region Max
        public double? Max
        {
            get { return (double?)GetValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
        }

        public static readonly DependencyProperty MaxProperty =
            DependencyProperty.Register("Max", typeof(double?), typeof(LimitedValueEditorView), new PropertyMetadata(null, UpdateDelta));
        #endregion

        #region DeltaMin
        public double? DeltaMin
        {
            get { return (double?)GetValue(DeltaMinProperty); }
            set { SetValue(DeltaMinProperty, value); }
        }

        /// <summary>
        /// Both deltas route to UpdateAbsolute, which rebuilds Min and Max around Avg.
        /// </summary>
        public static readonly DependencyProperty DeltaMinProperty =
            DependencyProperty.Register("DeltaMin", typeof(double?), typeof(LimitedValueEditorView), new PropertyMetadata(null, UpdateAbsolute));
        #endregion

        #region DeltaMax
        public double? DeltaMax
        {
            get { return (double?)GetValue(DeltaMaxProperty); }
            set { SetValue(DeltaMaxProperty, value); }
        }

        public static readonly DependencyProperty DeltaMaxProperty =
            DependencyProperty.Register("DeltaMax", typeof(double?), typeof(LimitedValueEditorView), new PropertyMetadata(null, UpdateAbsolute));

        #endregion

        #region NotNumberString
        public string NotNumberString
        {
            get { return (string) GetValue(NotNumberStringProperty); }
            set { SetValue(NotNumberStringProperty, value); }
        }

        /// <summary>
        /// Shown in place of a null Value; the label picks up a new text only on the next Value
        /// change.
        /// </summary>
        public static readonly DependencyProperty NotNumberStringProperty =
            DependencyProperty.Register("NotNumberString", typeof (string), typeof (LimitedValueEditorView), new PropertyMetadata("?"));
        #endregion

        #region AvgVisible
        public bool AvgVisible
        {
            get { return (bool)GetValue(AvgVisibleProperty); }
            set { SetValue(AvgVisibleProperty, value); }
        }

        public static readonly DependencyProperty AvgVisibleProperty =
            DependencyProperty.Register("AvgVisible", typeof(bool), typeof(LimitedValueEditorView), new PropertyMetadata(true, PropertyChangedCallback));
        #endregion

        #region MaxVisible
        public bool MaxVisible
        {
            get { return (bool)GetValue(MaxVisibleProperty); }
            set { SetValue(MaxVisibleProperty, value); }
        }

        public static readonly DependencyProperty MaxVisibleProperty =
            DependencyProperty.Register("MaxVisible", typeof(bool), typeof(LimitedValueEditorView), new PropertyMetadata(true, PropertyChangedCallback));
        #endregion

        #region MinVisible
        public bool MinVisible
        {
            get { return (bool)GetValue(MinVisibleProperty); }
            set { SetValue(MinVisibleProperty, value); }
        }

        public static readonly DependencyProperty MinVisibleProperty =
            DependencyProperty.Register("MinVisible", typeof(bool), typeof(LimitedValueEditorView), new PropertyMetadata(true, PropertyChangedCallback));
        #endregion

        #region ValueVisible
        public bool ValueVisible
        {
            get { return (bool)GetValue(ValueVisibleProperty); }
            set { SetValue(ValueVisibleProperty, value); }
        }

        public static readonly DependencyProperty ValueVisibleProperty =
            DependencyProperty.Register("ValueVisible", typeof(bool), typeof(LimitedValueEditorView), new PropertyMetadata(true, PropertyChangedCallback));
        #endregion

        #region CenterPointVisible
        public bool CenterPointVisible
        {
            get { return (bool)GetValue(CenterPointVisibleProperty); }
            set { SetValue(CenterPointVisibleProperty, value); }
        }

        /// <summary>
        /// Unlike the other flags, this one has the bool default of false.
        /// </summary>
        public static readonly DependencyProperty CenterPointVisibleProperty =
            DependencyProperty.Register("CenterPointVisible", typeof(bool), typeof(LimitedValueEditorView), new PropertyMetadata(PropertyChangedCallback));
        #endregion

        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
          ((LimitedValueEditorView)d).VisibilityChanged();
        }

        /// <summary>
        /// Runs only when one of the visibility flags changes, so until then these elements keep
        /// the visibility set in XAML. Hidden keeps each element's layout space, so the grid does
        /// not shift.
        /// </summary>
        private void VisibilityChanged()
        {
            MinTextBox.Visibility = MinLable.Visibility = MinVisible ? Visibility.Visible : Visibility.Hidden;
            MaxTextBox.Visibility = MaxLabel.Visibility = MaxVisible ? Visibility.Visible : Visibility.Hidden;
            AvgTextBox.Visibility = AvgLabel.Visibility = AvgVisible ? Visibility.Visible : Visibility.Hidden;
            ValueLabel.Visibility = ValueVisible ? Visibility.Visible : Visibility.Hidden;

            SetCenterPoint.Visibility = CenterPointVisible ? Visibility.Visible : Visibility.Hidden;
        }

        private static void ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
          ((LimitedValueEditorView)d).ValueChanged();
        }

        private void ValueChanged()
        {
            // A null FormatString formats the number in the default general form.
            if(Value.HasValue)
                ValueLabel.Content = Value.Value.ToString(FormatString);
            else
                ValueLabel.Content = NotNumberString;
        }

        private static void UpdateAvg(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LimitedValueEditorView)d).UpdateAvg();
        }
        private static void UpdateDelta(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LimitedValueEditorView)d).UpdateDelta();
        }

        private static void UpdateAbsolute(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LimitedValueEditorView)d).UpdateAbsolute();
        }

        /// <summary>
        /// Set while one of the update methods is writing related properties, so the callbacks
        /// those writes trigger return at once instead of recursing.
        /// </summary>
        private bool _internalChange;
        /// <summary>
        /// Three cases: a null Avg clears both bounds and keeps the deltas; with a delta missing,
        /// the deltas are derived from the existing bounds (Avg 10, Min 7, Max 14 gives DeltaMin 3
        /// and DeltaMax 4); otherwise the bounds follow the deltas (Avg 10, DeltaMin 2, DeltaMax 3
        /// gives Min 8 and Max 13).
        /// </summary>
        private void UpdateAvg()
        {
           
            if (_internalChange)
                return;
            _internalChange = true;
            if (Avg.HasValue == false)
            {
                Min = null;
                Max = null;
            }
            else if (DeltaMin == null || DeltaMax == null)
            {
                DeltaMin = Avg - Min;
                DeltaMax = Max - Avg;
            }
            else
            {
                Min = Avg.Value - DeltaMin;
                Max = Avg.Value + DeltaMax;
            }
            _internalChange = false;
            

        }

        /// <summary>
        /// Nullable arithmetic makes a bound null when its delta is null. Example: Avg 10 and
        /// DeltaMin 2.5 give Min 7.5.
        /// </summary>
        private void UpdateAbsolute()
        {
            if (_internalChange)
                return;
            _internalChange = true;
            if (Avg.HasValue == false)
            {
                Min = null;
                Max = null;
            }
            else
            {
                Min = Avg.Value - DeltaMin;
                Max = Avg.Value + DeltaMax;
            }
            _internalChange = false;
           
        }

        /// <summary>
        /// Lifted subtraction yields a null delta whenever Avg or the matching bound is null.
        /// Example: Avg 10, Min 8 and Max 13 give DeltaMin 2 and DeltaMax 3.
        /// </summary>
        private void UpdateDelta()
        {
            if (_internalChange)
                return;
            _internalChange = true;
            DeltaMin = Avg - Min;
            DeltaMax = Max - Avg;
            _internalChange = false;
        }

        

        /// <summary>
        /// Lets either decimal key type the current culture's separator. Where the separator is
        /// ".", the comma key inserts "."; where it is ",", the numeric-pad decimal key inserts
        /// ",". The key press is consumed, the separator is inserted at the caret, and the caret
        /// moves just past it.
        /// </summary>
        private void MinTextBox_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var sss = e.OriginalSource as TextBox;
            var sep = CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator;
           if((sep=="." && e.Key == Key.OemComma)|| (sep == "," && e.Key == Key.Decimal))
           {
               e.Handled = true;
               var old = sss.CaretIndex;
               sss.Text = sss.Text.Insert(sss.CaretIndex, sep);
               sss.CaretIndex = old + 1;
           }
        }
    }
}

/*
 * A control that shows a read-only ViewedValue next to a text box for editing the nullable double
 * EditedValue. Each is formatted with its own format string, and null shows NotNumberString. Focus
 * entry sets IsEditing, which stops value changes from overwriting the text box while the viewed
 * text keeps updating. Focus loss parses the text back into EditedValue and clears IsEditing.
 * IsBusy disables both parts and shows a progress bar, and IsHighlight shows or hides a border.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using MahApps.Metro.Controls;

namespace ElbeBex.RcuV2
{
  /// <summary>
  /// Interaction logic for TextBoxWithTextView.xaml
  /// </summary>
  public partial class TextBoxWithTextView : UserControl
  {
    public TextBoxWithTextView()
    {
      // InitializeComponent must run first, because the lines below use the named elements it
      // creates.
      InitializeComponent();
      // The cell's edited value and editing state are bound here, as local values: this view writes them
      // itself, and a written value would replace a binding set by the column's style.
      SetBinding(EditedValueProperty, new Binding("EditedValue") { Mode = BindingMode.TwoWay });
      SetBinding(IsEditingProperty, new Binding("IsEditing") { Mode = BindingMode.TwoWay });

      // Fills both texts from the current values before any change callback has run.
      UpdateText();

      EditedValueTextBox.GotFocus += EditedValueTextBoxGotFocus;
      EditedValueTextBox.LostFocus += EditedValueTextBoxLostFocus;

      // IsHighlight starts false and its callback runs only on change, so the border is hidden
      // here to match.
      HighLightBorder.Visibility = Visibility.Collapsed;
    }

    private void EditedValueTextBoxLostFocus(object sender, RoutedEventArgs e)
    {
      // Each focus loss writes the parsed text back to EditedValue, whether or not it was edited.
      UpdateGainTextBox();
      // No UpdateText follows and IsEditing has no callback, so the box keeps the text as typed
      // until a later property change reformats it.
      IsEditing = false;
    }

    private void UpdateGainTextBox()
    {
      double viewedValue;

      // Parses with the current culture, the same one the text is formatted with;
      // unparseable text sets EditedValue to null.
      if (double.TryParse(EditedValueTextBox.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out viewedValue))
        EditedValue = viewedValue;
      else
        EditedValue = null;
    }

    private void EditedValueTextBoxGotFocus(object sender, RoutedEventArgs e)
    {
      // Marks editing so that incoming EditedValue changes leave the typed text alone.
      IsEditing= true;
    }

    public bool IsHighlight
    {
      get { return (bool)GetValue(IsHighlightProperty); }
      set { SetValue(IsHighlightProperty, value); }
    }

    public bool IsBusy
    {
      get { return (bool)GetValue(IsBusyProperty); }
      set { SetValue(IsBusyProperty, value); }
    }

    public bool IsEditing
    {
      get { return (bool) GetValue(IsEditingProperty); }
      set { SetValue(IsEditingProperty, value); }
    }

    public double? EditedValue
    {
      get { return (double?) GetValue(EditedValueProperty); }
      set { SetValue(EditedValueProperty, value); }
    }

    public double? ViewedValue
    {
      get { return (double?) GetValue(ViewedValueProperty); }
      set { SetValue(ViewedValueProperty, value); }
    }

    public string EditedValueFormatString
    {
      get { return (string) GetValue(EditedValueFormatStringProperty); }
      set { SetValue(EditedValueFormatStringProperty, value); }
    }

    public string ViewedValueFormatString
    {
      get { return (string) GetValue(ViewedValueFormatStringProperty); }
      set { SetValue(ViewedValueFormatStringProperty, value); }
    }

    public string NotNumberString
    {
      get { return (string)GetValue(NotNumberStringProperty); }
      set { SetValue(NotNumberStringProperty, value); }
    }

    public static readonly DependencyProperty IsHighlightProperty = DependencyProperty.Register("IsHighlight", typeof(bool), typeof(TextBoxWithTextView), new PropertyMetadata(false, PropertyChangedCallback));
    public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register("IsBusy", typeof(bool), typeof(TextBoxWithTextView), new PropertyMetadata(false, PropertyChangedCallback));
    /// <summary>
    /// Registered without a callback, so changing it never reformats either text.
    /// </summary>
    public static readonly DependencyProperty IsEditingProperty = DependencyProperty.Register("IsEditing", typeof (bool), typeof (TextBoxWithTextView), new PropertyMetadata(false));

    public static readonly DependencyProperty EditedValueProperty = DependencyProperty.Register("EditedValue", typeof(double?), typeof(TextBoxWithTextView), new PropertyMetadata(null, PropertyChangedCallback));
    public static readonly DependencyProperty ViewedValueProperty = DependencyProperty.Register("ViewedValue", typeof(double?), typeof(TextBoxWithTextView), new PropertyMetadata(null, PropertyChangedCallback));
    public static readonly DependencyProperty EditedValueFormatStringProperty = DependencyProperty.Register("EditedValueFormatString", typeof(string), typeof(TextBoxWithTextView), new PropertyMetadata("0.000", PropertyChangedCallback));
    public static readonly DependencyProperty ViewedValueFormatStringProperty = DependencyProperty.Register("ViewedValueFormatString", typeof(string), typeof(TextBoxWithTextView), new PropertyMetadata("0.000", PropertyChangedCallback));
    public static readonly DependencyProperty NotNumberStringProperty = DependencyProperty.Register("NotNumberString", typeof(string), typeof(TextBoxWithTextView), new PropertyMetadata("?", PropertyChangedCallback));


    /// <summary>
    /// Three-way dispatch: IsBusy goes to BusyStateUpdate, IsHighlight to UpdateHighlight, and
    /// every other property registered with this callback to UpdateText.
    /// </summary>
    static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
      if (e.Property == IsBusyProperty)
        ((TextBoxWithTextView)dependencyObject).BusyStateUpdate();
      else
        if (e.Property == IsHighlightProperty)
          ((TextBoxWithTextView)dependencyObject).UpdateHighlight();
        else
          ((TextBoxWithTextView)dependencyObject).UpdateText();
    }

    private void UpdateHighlight()
    {
      HighLightBorder.Visibility = IsHighlight ? Visibility.Visible : Visibility.Collapsed;
    }

    private void BusyStateUpdate()
    {
      ProgressBar.Visibility = IsBusy ? Visibility.Visible : Visibility.Collapsed;
      // Unlike in TextBoxView, both parts stay visible and are only disabled while busy.
      ViewedTextBlock.IsEnabled = !IsBusy;
      EditedValueTextBox.IsEnabled = !IsBusy;
    }

    private void UpdateText()
    {
      // The viewed text updates even during editing; only the text box below is guarded by
      // IsEditing. With "0.000", 1.5 shows as "1.500".
      ViewedTextBlock.Text =  ViewedValue == null ? NotNumberString : ViewedValue.Value.ToString(ViewedValueFormatString);

      if (!IsEditing)
        EditedValueTextBox.Text = EditedValue == null ? NotNumberString : EditedValue.Value.ToString(EditedValueFormatString);
    }
  }
}

/*
 * A text box control for editing a nullable decimal bound from its DataContext. The text is
 * formatted from EditedValue only while IsEditing is false, and the text last shown this way is
 * kept in _originStr. Focus entry sets IsEditing, focus loss parses changed text back into
 * EditedValue, and Escape restores the kept text. IsBusy swaps the text box for a progress bar.
 */
using System.CodeDom.Compiler;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace ElbeBex.RcuV2
{
  /// <summary>
  /// Interaction logic for TextBoxView.xaml
  /// </summary>
  public partial class TextBoxView : UserControl
  {
    /// <summary>
    /// Text last written by UpdateText; compared on focus loss to skip the write-back, and restored
    /// by Escape.
    /// </summary>
    private string _originStr;

    public TextBoxView()
    {
      InitializeComponent();
      // The cell's edited value and editing state are bound here, as local values: this view writes them
      // itself, and a written value would replace a binding set by the column's style.
      SetBinding(EditedValueProperty, new Binding("EditedValue") { Mode = BindingMode.TwoWay });
      SetBinding(IsEditingProperty, new Binding("IsEditing") { Mode = BindingMode.TwoWay });
      
      // Fills the box and _originStr from the current values; while EditedValue keeps its null
      // default, no change callback fires to do so.
      UpdateText();

      EditedValueTextBox.GotFocus += EditedValueTextBoxGotFocus;
      EditedValueTextBox.LostFocus += EditedValueTextBoxLostFocus;
    }

    private void EditedValueTextBoxLostFocus(object sender, RoutedEventArgs e)
    {
      UpdateGainTextBox();
      // Cleared after the write-back; while IsEditing is still true, UpdateText skips the box, so
      // the text is refreshed explicitly once editing ends.
      IsEditing = false;
      UpdateText();
    }

    private void UpdateGainTextBox()
    {
      // Unchanged text is not parsed, so leaving the box without editing keeps the exact value:
      // 1.23456 shown as "1.235" stays 1.23456.
      if (EditedValueTextBox.Text.Equals(_originStr))
        return;

      // Commas become dots before an invariant-culture parse, so "1,5" and "1.5" both give 1.5.
      EditedValueTextBox.Text = EditedValueTextBox.Text.Replace(',', '.');
      decimal viewedValue;

      // Text that fails to parse, such as "abc" or an empty box, sets EditedValue to null.
      if (decimal.TryParse(EditedValueTextBox.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out viewedValue))
        EditedValue = viewedValue;
      else
        EditedValue = null;
    }

    private void EditedValueTextBoxGotFocus(object sender, RoutedEventArgs e)
    {
      // Set on focus so that later value updates don't overwrite the text being typed.
      IsEditing= true;
    }

    public bool IsBusy
    {
      get { return (bool)GetValue(IsBusyProperty); }
      set { SetValue(IsBusyProperty, value); }
    }

    public bool IsEditing
    {
      get { return (bool)GetValue(IsEditingProperty); }
      set { SetValue(IsEditingProperty, value); }
    }

    public decimal? EditedValue
    {
      get { return (decimal?)GetValue(EditedValueProperty); }
      set { SetValue(EditedValueProperty, value); }
    }

    public string EditedValueFormatString
    {
      get { return (string) GetValue(EditedValueFormatStringProperty); }
      set { SetValue(EditedValueFormatStringProperty, value); }
    }

    public string NotNumberString
    {
      get { return (string)GetValue(NotNumberStringProperty); }
      set { SetValue(NotNumberStringProperty, value); }
    }

    public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register("IsBusy", typeof(bool), typeof(TextBoxView), new PropertyMetadata(false, PropertyChangedCallback));
    public static readonly DependencyProperty IsEditingProperty = DependencyProperty.Register("IsEditing", typeof (bool), typeof (TextBoxView), new PropertyMetadata(false));
    public static readonly DependencyProperty EditedValueProperty = DependencyProperty.Register("EditedValue", typeof(decimal?), typeof(TextBoxView), new PropertyMetadata(null, PropertyChangedCallback));
    public static readonly DependencyProperty EditedValueFormatStringProperty = DependencyProperty.Register("EditedValueFormatString", typeof(string), typeof(TextBoxView), new PropertyMetadata("0.000", PropertyChangedCallback));
    public static readonly DependencyProperty NotNumberStringProperty = DependencyProperty.Register("NotNumberString", typeof(string), typeof(TextBoxView), new PropertyMetadata("?", PropertyChangedCallback));

    /// <summary>
    /// IsBusy switches visibility; every other property registered with this callback reformats the
    /// text.
    /// </summary>
    static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
      if (e.Property == IsBusyProperty)
        ((TextBoxView) dependencyObject).BusyStateUpdate();
      else
        ((TextBoxView) dependencyObject).UpdateText();
    }

    private void BusyStateUpdate()
    {
      ProgressBar.Visibility = IsBusy ? Visibility.Visible : Visibility.Collapsed;
      EditedValueTextBox.Visibility= !IsBusy ? Visibility.Visible : Visibility.Collapsed;
    }

    private void UpdateText()
    {
      if (!IsEditing)
      {
        // Formats in the current culture: with "0.000", 2.5 shows as "2.500", and null shows
        // NotNumberString.
        EditedValueTextBox.Text = EditedValue == null ? NotNumberString : EditedValue.Value.ToString(EditedValueFormatString);
        _originStr = EditedValueTextBox.Text;
      }
    }

    private void EditedValueTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Escape)
      {
        // The restored text matches _originStr, so the next focus loss skips the write-back.
        EditedValueTextBox.Text = _originStr;
      }
    }
  }
}

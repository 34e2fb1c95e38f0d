/*
 * Code-behind for a WPF view. Its TextKeyDown handler moves keyboard focus to the next control
 * once a text box holds as many characters as the number in its Tag.
 */
using System.Windows.Controls;
using ElbeBex.View.AutoselectBox;
using System.Windows;
using System.Windows.Input;
namespace ElbeBex.Guid
{
    /// <summary>
    /// Логика взаимодействия для GuidWindowView.xaml
    /// </summary>
    public partial class GuidWindowView
    {
        public GuidWindowView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Автоматический переход между полями ввода определенной длины
        /// </summary>
        private void TextKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key >= Key.A && e.Key <= Key.Z || e.Key >= Key.D0 && e.Key <= Key.D9 || e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                var tb = e.Source as TextBox;
                if (tb == null || tb.Tag == null || tb.Text == null) return;

                // A typed key replaces the selected text, so the box is not treated as full.
                if (!string.IsNullOrWhiteSpace(tb.SelectedText)) return;

                var max = 0;
                if (!int.TryParse(tb.Tag.ToString(), out max)) return;
                // This runs on KeyDown, before the key's character is added. With Tag "4", focus
                // moves on the key press after the fourth character.
                if (tb.Text.Length >= max)
                {
                    var tr = new TraversalRequest(FocusNavigationDirection.Next);
                    (Keyboard.FocusedElement as UIElement)?.MoveFocus(tr);
                }
            }
        }
    }
}

/*
 * Defines a grid column whose cells are TextBoxView controls built from a template made in code;
 * each cell takes its style from an application resource, its data from one entry of its row's
 * Items, and its edit format from the column.
 */
using System.Windows;
using System.Windows.Data;

namespace ElbeBex.RcuV2
{
	public class TextBoxViewColumn : ExtendedGridColumnWithCell
	{
		/// <summary>
		/// The default "+0.0;-0.0;+0.0" has positive, negative and zero sections, so as a .NET
		/// numeric format 2.5 shows as "+2.5" and 0 as "+0.0".
		/// </summary>
		public static readonly DependencyProperty EditedValueFormatStringProperty = DependencyProperty.Register(
			"EditedValueFormatString", typeof(string), typeof(TextBoxViewColumn),
			new PropertyMetadata("+0.0;-0.0;+0.0", PropertyChangedCallback));

		/// <summary>
		/// A constructor argument of 4 gives the base the string "TextBoxViewColumn4".
		/// </summary>
		public TextBoxViewColumn(int columnIndex)
			: base("TextBoxViewColumn" + columnIndex, columnIndex)
		{
			// create template
			FrameworkElementFactory canvasView = new FrameworkElementFactory(typeof(TextBoxView));
			DataTemplate cellDataTemplate = new DataTemplate { VisualTree = canvasView };

			canvasView.SetBinding(FrameworkElement.StyleProperty, new Binding
			{
				Source = Application.Current.Resources["TextBoxViewStyle"]
			});

			// The path is resolved against each row's item, so a ColumnIndex of 2 makes every
			// cell's data context Items[2] of its own row.
			canvasView.SetBinding(FrameworkElement.DataContextProperty, new Binding(string.Format("Items[{0}]", ColumnIndex)));

			// With the column as Source, every cell built from this template shares the column's
			// single format value, and TwoWay writes a change made through a cell back to the
			// column.
			canvasView.SetBinding(TextBoxView.EditedValueFormatStringProperty, new Binding
			{
				Path = new PropertyPath(EditedValueFormatStringProperty.Name),
				Source = this,
				Mode = BindingMode.TwoWay
			});

			CellTemplate = cellDataTemplate;
		}

		private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
		}

		public string EditedValueFormatString
		{
			get { return (string)GetValue(EditedValueFormatStringProperty); }
			set { SetValue(EditedValueFormatStringProperty, value); }
		}
	}
}

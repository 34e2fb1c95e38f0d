/*
 * Defines a grid column whose cells are TextBoxWithTextView controls built from a template made in
 * the constructor. Each cell is styled by an application resource and takes its data context from
 * one element of its row's Items. Each cell also binds two format strings, one for viewing and one
 * for editing, two-way to the column, so all of the column's cells share them.
 */
using System.Windows;
using System.Windows.Data;

namespace ElbeBex.RcuV2
{
	public class TextBoxWithTextColumn : ExtendedGridColumnWithCell
	{
		/// <summary>
		/// This can be set apart from EditedValueFormatString, though both start as
		/// "+0.0;-0.0;+0.0" (positive, negative and zero sections).
		/// </summary>
		public static readonly DependencyProperty ViewedValueFormatStringProperty = DependencyProperty.Register(
			"ViewedValueFormatString", typeof(string), typeof(TextBoxWithTextColumn),
			new PropertyMetadata("+0.0;-0.0;+0.0"));

		public static readonly DependencyProperty EditedValueFormatStringProperty = DependencyProperty.Register(
			"EditedValueFormatString", typeof(string), typeof(TextBoxWithTextColumn),
			new PropertyMetadata("+0.0;-0.0;+0.0"));

		public TextBoxWithTextColumn(int rawIndexBinding)
			: base("TextBoxWithTextColumn" + rawIndexBinding, rawIndexBinding)
		{
			// create template
			FrameworkElementFactory canvasView = new FrameworkElementFactory(typeof(TextBoxWithTextView));
			DataTemplate cellDataTemplate = new DataTemplate { VisualTree = canvasView };

			canvasView.SetBinding(FrameworkElement.StyleProperty, new Binding
			{
				Source = Application.Current.Resources["TextBoxWithTextViewStyle"]
			});

			// The path is resolved against each row item, so a ColumnIndex of 1 gives the path
			// "Items[1]".
			canvasView.SetBinding(FrameworkElement.DataContextProperty, new Binding(string.Format("Items[{0}]", ColumnIndex)));

			canvasView.SetBinding(TextBoxWithTextView.EditedValueFormatStringProperty, new Binding
			{
				Path = new PropertyPath(EditedValueFormatStringProperty.Name),
				Source = this,
				Mode = BindingMode.TwoWay
			});

			// As with the edited format, the column holds the single value, so setting it on the
			// column reaches every cell made from the template.
			canvasView.SetBinding(TextBoxWithTextView.ViewedValueFormatStringProperty, new Binding
			{
				Path = new PropertyPath(ViewedValueFormatStringProperty.Name),
				Source = this,
				Mode = BindingMode.TwoWay
			});

			// The template is assigned last, after every binding is set on the factory, because a
			// template's factory can't be changed once the template has been sealed by use.
			CellTemplate = cellDataTemplate;
		}

		public string ViewedValueFormatString
		{
			get { return (string)GetValue(ViewedValueFormatStringProperty); }
			set { SetValue(ViewedValueFormatStringProperty, value); }
		}

		public string EditedValueFormatString
		{
			get { return (string)GetValue(EditedValueFormatStringProperty); }
			set { SetValue(EditedValueFormatStringProperty, value); }
		}
	}
}

/*
 * Supplies the orientation for a tree item's child panel. When the bound value is an
 * ItemsPresenter whose templated parent is a TreeViewItem, it returns Vertical. For any other
 * value it returns Binding.DoNothing, which leaves the target property unchanged. Converting back
 * always throws.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ElbeBex.DeviceBrowser
{
	[ValueConversion(typeof(ItemsPresenter), typeof(Orientation))]
	public class ItemsPanelOrientationConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// value is ItemsPresenter
			// ItemsPresenter's TemplatedParent is TreeViewItem
			var treeViewItem = (value as ItemsPresenter)?.TemplatedParent as TreeViewItem;
			if (treeViewItem == null)
				return Binding.DoNothing;

			ItemsControl.ItemsControlFromItemContainer(treeViewItem);

			return Orientation.Vertical;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException("Cannot convert back.");
		}
	}
}

/*
 * Wraps a complex node: a double click expands it, a single click bubbles a selection event, child
 * items are sorted when the view loads, and search also matches the virtual path and Vid.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using ElbeBex.Core.Extentions;
using ElbeBex.UrbNet;

namespace ElbeBex.DeviceBrowser
{
	public class InfraComplexDeviceViewModel : InfraDeviceViewModel
	{
		public InfraComplexDeviceViewModel(InfraNodeModel info)
			: base(info)
		{
		}

		public override void Click(MouseButtonEventArgs args)
		{
			// Two or more clicks expand the node without also selecting it.
			if (args.ClickCount > 1)
			{
				Expand();
				return;
			}

			Buble(new SelectedNewItemBubleEvent(this));
		}

		protected override void OnViewLoaded(object view)
		{
			var deviceView = CollectionViewSource.GetDefaultView(Items);
			// Shorter virtual paths come first; ties fall to the path text, then to the display
			// name.
			deviceView?.SortDescriptions.Add(new SortDescription("VirtualPathLength", ListSortDirection.Ascending));
			deviceView?.SortDescriptions.Add(new SortDescription("VirtualPath", ListSortDirection.Ascending));
			deviceView?.SortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));

			base.OnViewLoaded(view);
		}

		protected override bool FilterByText(string searchText)
		{
			// Case is ignored; a null path or Info yields false, not a match.
			return base.FilterByText(searchText) ||
				VirtualPath?.Contains(searchText, System.StringComparison.InvariantCultureIgnoreCase) == true||
				Info?.Vid.ToString().Contains(searchText, System.StringComparison.InvariantCultureIgnoreCase)==true;
		}
	}
}

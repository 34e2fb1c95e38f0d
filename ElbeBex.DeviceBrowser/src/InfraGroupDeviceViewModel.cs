/*
 * Wraps a group node whose child items are sorted when the view loads, before base loading runs.
 */
using System.ComponentModel;
using System.Windows.Data;
using ElbeBex.UrbNet;

namespace ElbeBex.DeviceBrowser
{
	public class InfraGroupDeviceViewModel : InfraDeviceViewModel
	{
		public InfraGroupDeviceViewModel(InfraNodeModel info)
			: base(info)
		{
		}

		protected override void OnViewLoaded(object view)
		{
			var deviceView = CollectionViewSource.GetDefaultView(Items);
			// Sort order: shorter virtual paths first (a length of 3 before 10), then the path
			// text, then the display name.
			deviceView?.SortDescriptions.Add(new SortDescription("VirtualPathLength", ListSortDirection.Ascending));
			deviceView?.SortDescriptions.Add(new SortDescription("VirtualPath", ListSortDirection.Ascending));
			deviceView?.SortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));

			base.OnViewLoaded(view);
		}
	}
}

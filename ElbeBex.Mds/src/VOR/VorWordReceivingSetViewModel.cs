/*
 * Group view model for one VOR receiving channel. It holds seven received-word children and, once
 * its view loads, sets the view width from a column count.
 */
using System;
using Net.Services.ASCD;
using Net.Services.Mds;
using ElbeBex.Mds.VOR.ReceivWords;

namespace ElbeBex.Mds.VOR
{
	public class VorWordReceivingSetViewModel : ControlsGroupViewModel<VorPackage, PackageForGroupUpdateVor>
	{
		public VorWordReceivingSetViewModel(Func<VorPackage, string> title, Func<VorPackage, PackageForGroupUpdateVor> getter)
			: base(title, getter)
		{
			ActivateItem(new Word024ViewModel());
			ActivateItem(new Word027ViewModel());
			ActivateItem(new Word034ViewModel());
			ActivateItem(new Word100ViewModel());
			ActivateItem(new Word110ViewModel());
			ActivateItem(new Word222ViewModel());
			ActivateItem(new Word005ViewModel());
		}

		protected override void OnViewLoaded(object view)
		{
			base.OnViewLoaded(view);
			UpdateWidth(4);
		}

		private void UpdateWidth(int width)
		{
			var thisView = GetView() as VorWordReceivingSetView;
			if (thisView == null)
				return;

			// For a width of 4 the result is 4 * 100 - 10 = 390. Nothing is set until a view of
			// this type is attached.
			thisView.Width = width * 100 - 10;
		}
	}
}

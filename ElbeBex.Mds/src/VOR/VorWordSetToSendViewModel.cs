/*
 * Send panel for VOR-85 ARINC-429 words, built on BaseWordSetToSendViewModel. It supplies five
 * editable words. It converts the selector's Kit and InputSelection enums to and from int for the
 * base class. It routes selector reads and writes to the driver's VOR calls.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Caliburn.Micro;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using Net.Services.Mds;
using ElbeBex.Mds.VOR.SendWords;

namespace ElbeBex.Mds.VOR
{
	public class VorWordSetToSendViewModel : BaseWordSetToSendViewModel<BVorOutputSelector>
	{
		public VorWordSetToSendViewModel(IMds driver, iDeviceLibrary lib) : base(driver, lib)
		{
			DisplayName = "VOR-85. Отправка слов ARINC-429";
		}

		/// <summary>
		/// The base class works with int values, and these casts map the enum values to and from
		/// them one to one.
		/// </summary>
		protected override Func<BVorOutputSelector, int> KitGetter => a => (int) a.Kit;

		protected override Action<int, BVorOutputSelector> KitSetter =>
			(kit, a) => a.Kit = (EKitOutputEnum) kit;

		protected override Func<BVorOutputSelector, int> InputSelectionGetter => a => (int) a.InputSelection;

		protected override Action<int, BVorOutputSelector> InputSelectionSetter =>
			(inpSel, a) => a.InputSelection = (EInputSelectionEnum) inpSel;

		/// <summary>
		/// The order of this list is the order in which the word panels are handed to the base
		/// class.
		/// </summary>
		protected override IEnumerable<IScreen> GetWords(IMds driver, iDeviceLibrary lib)
			=> new List<IScreen>()
			{
				new Word024ViewModel(driver, lib),
				new Word027ViewModel(driver, lib),
				new Word034ViewModel(driver, lib),
				new Word100ViewModel(driver, lib),
				new Word110ViewModel(driver, lib),
			};

		protected override Task<BVorOutputSelector> GetOutputSelector(IMds driver) => driver.GetVorOutputSelector();

		/// <summary>
		/// The driver receives a callback rather than the selector itself. The callback copies the
		/// edited selector's instance into the instance it is given.
		/// </summary>
		protected override Task SetOutputSelector(IMds driver, BVorOutputSelector selector)
			=> driver.SetVorOutputSelector(a => a.GetInstance().copyFrom(selector.GetInstance()));

		protected override void OnViewLoaded(object view)
		{
			base.OnViewLoaded(view);
			UpdateWidth(4);
		}

		private void UpdateWidth(int width)
		{
			var thisView = GetView() as VorWordSetToSendView;
			if (thisView == null)
				return;

			// For a width of 4 the result is 4 * 100 - 10 = 390. Nothing is set until a view of
			// this type is attached.
			thisView.Width = width * 100 - 10;
		}
	}
}

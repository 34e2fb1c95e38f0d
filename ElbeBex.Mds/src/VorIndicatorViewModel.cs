/*
 * Polls the VOR discrete input indicator once per second and shows six states: three ready or on
 * flags, and three modulation tones that count as active when their value is nonzero. The items
 * first show "unknown" and then a value built from the service. After that, the sampler drives
 * OnUpdate, which shows a missing connection, an error, or fresh values.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using System.Windows.Media;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using Net.Services.Mds;


namespace ElbeBex.Mds
{
	public class VorIndicatorViewModel : WidgetWithBlockTypeUpdateViewModel
	{
		private readonly IMds _mds;
		/// <summary>
		/// The same one-second span is passed as both timing arguments of the sampler.
		/// </summary>
		readonly TimeSpan _period = TimeSpan.FromSeconds(1);

		public VorIndicatorViewModel (IMds mds, Net.Services.IUddbNetService svc)
		{
			DisplayName				= "Выходные дискретные сигналы VOR";
			Width					= 3;
			_mds					= mds;
			var sampler				= new CallbackSampler<SVorInputIndicator>
				(_period, _period, Update);
			sampler.Subscribe		(OnUpdate, Cancel);
			// Cancelling Cancel disposes the sampler, which stops polling.
			Cancel.Register			(() => sampler?.Dispose());

			ActivateItem (new ValueWithStateViewModel<SVorInputIndicator> (
				a => a.Other.ArumReadyItemProxyType ().Title,
				a => a.Other.ArumReady));

			ActivateItem (new ValueWithStateViewModel<SVorInputIndicator> (
				a => a.Other.PchOnItemProxyType ().Title,
				a => a.Other.PchOn));

			ActivateItem (new ValueWithStateViewModel<SVorInputIndicator> (
				a => a.Other.SchkReadyItemProxyType ().Title,
				a => a.Other.SchkReady));

			ActivateItem (new ValueWithStateViewModel<SVorInputIndicator> (
				a => a.Modulation.Modulation400HzItemProxyType ().Title,
				a => a.Modulation.Modulation400Hz != 0));

			ActivateItem (new ValueWithStateViewModel<SVorInputIndicator> (
				a => a.Modulation.Modulation1300HzItemProxyType ().Title,
				a => a.Modulation.Modulation1300Hz != 0));

			ActivateItem (new ValueWithStateViewModel<SVorInputIndicator> (
				a => a.Modulation.Modulation3000HzItemProxyType ().Title,
				a => a.Modulation.Modulation3000Hz != 0));

			var initial				= new SVorInputIndicator (svc);
			SetAllToUnknown			();
			// The items are set to unknown first, and then the value built from svc overwrites
			// whatever it supplies.
			foreach (var pr in Items.Cast<ValueWithStateViewModel<SVorInputIndicator>> ()
				.IgnoreNulls ())
			{
				pr.Update	(initial);
			}
		}

		void OnUpdate (Sample<SVorInputIndicator> sample)
		{
			// The null check runs before the IsError check, so a sample with no value is always
			// treated as no connection and the items are reset to unknown.
			if (sample.Value == null)
			{
				SetUnavalable		("Нет подключения", "lan-disconnect", "", Brushes.Red);
				SetAllToUnknown		();
				return;
			}
			if (sample.IsError)
			{
				// An error only changes the availability banner; the items keep their last values.
				SetUnavalable		("Ошибка подключения", "lan-disconnect", sample.Error.Message, Brushes.Red);
				return;
			}
			SetAvalable				();
			foreach (var pr in Items.Cast<ValueWithStateViewModel<SVorInputIndicator>> ())
			{
				pr.Update			(sample.Value);
			}
		}

		void SetAllToUnknown ()
		{
			foreach (var pr in Items.Cast<ValueWithStateViewModel<SVorInputIndicator>> ()
				.IgnoreNulls ())
			{
				pr.Icon.IconBrush		= Brushes.Gray;
				pr.Icon.IconName		= "help_circle_outline";
				pr.Icon.DisplayName		= "Неизвестно";
				pr.Value				= "Неизвестно";
			}
		}

		private Task<SVorInputIndicator> Update ()
		{
			// While the widget is hidden, no request reaches the service and the result is null.
			return IsVisible ? _mds.VorInputIndicator() : Task.FromResult<SVorInputIndicator> (null);
		}

		protected override void IsForThisBlock (EConnectedBlocksEnum value)
		{
			// Only a VOR_MDS block makes the widget visible, and this in turn allows polling.
			IsVisible = value == EConnectedBlocksEnum.VOR_MDS;
		}
	}
}

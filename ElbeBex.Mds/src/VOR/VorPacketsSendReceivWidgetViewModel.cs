/*
 * Widget that polls VOR-85 words and statistics from the driver every 250 ms and passes each
 * result to three children: the send panel and one receiving set per channel. The constructor
 * builds the sampler and the children, then seeds every updatable child with a package of empty
 * structures. Each later sample goes through OnUpdate, which forwards only successful, non-null
 * packages. Polling yields nothing while the widget is hidden, and visibility follows the
 * connected block type.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services;
using Net.Services.ASCD;
using Net.Services.Mds;

namespace ElbeBex.Mds.VOR
{
	public class VorPacketsSendReceivWidgetViewModel : WidgetWithBlockTypeUpdateViewModel
	{
		private readonly IMds _driver;

		private readonly ControlsGroupViewModel _channel1;

		private readonly ControlsGroupViewModel _channel2;

		private readonly TimeSpan _period = TimeSpan.FromMilliseconds(250);
		private readonly iDeviceLibrary _lib;
		private readonly ControlsGroupViewModel _setToSend;

		public VorPacketsSendReceivWidgetViewModel(IMds driver, IUddbNetService urb)
		{
			_driver = driver;
			_lib = urb.DeviceLibrary;
			Width = 12;
			DisplayName = "Слова VOR-85";

			// Both timing arguments are the 250 ms period. The sampler is disposed once the
			// widget's token is cancelled, which Dispose does on close.
			var sampler = new CallbackSampler<VorPackage>(_period, _period, Update);
			Cancel.Register(() => sampler?.Dispose());
			sampler.Subscribe(OnUpdate, Cancel);

			// Placeholder built only from the library, so the children have content before the
			// first poll completes.
			var sampleVor = new VorPackage()
			{
				Channels = new SArincChannelsVOR(_lib),
				ValueStatisticsChannels = new SArincChannelsWordValueStatistics(_lib),
				IntervalStatisticsChannels = new SArincChannelsWordIntervalStatisticsVOR(_lib),
				TransferStatisticShannels = new SArincTransferStatisticVor(_lib)
			};

			_setToSend = new VorWordSetToSendViewModel(driver, _lib);

			// Each channel set gets a title selector and a getter that picks that channel's slice
			// out of the full package.
			_channel1 = new VorWordReceivingSetViewModel(
					a => a.Channels.Channel1ItemProxyType().Title,
					a => new PackageForGroupUpdateVor
					{
						Words = a.Channels.Channel1,
						ValueStatistics = a.ValueStatisticsChannels.Channel1,
						IntervalStatistics = a.IntervalStatisticsChannels.Channel1,
						TransferStatistic = a.TransferStatisticShannels.Channel1
					}
				);



			_channel2 = new VorWordReceivingSetViewModel(
					a => a.Channels.Channel2ItemProxyType().Title,
					a => new PackageForGroupUpdateVor
					{
						Words = a.Channels.Channel2,
						ValueStatistics = a.ValueStatisticsChannels.Channel2,
						IntervalStatistics = a.IntervalStatisticsChannels.Channel2,
						TransferStatistic = a.TransferStatisticShannels.Channel2
					}
				);


			// Activation order sets the order of Items: the send panel first, then channel 1, then
			// channel 2.
			ActivateItem(_setToSend);
			ActivateItem(_channel1);
			ActivateItem(_channel2);

			// Only children implementing IUpdatable<VorPackage> receive the seed; the rest are
			// dropped by the null filter.
			foreach (var child in Items.Select(a=>a as IUpdatable<VorPackage>).IgnoreNulls())
			{
				child.Update(sampleVor);
			}
		}
		
		private void OnUpdate(Sample<VorPackage> sample)
		{
			if (sample.IsError)
				return;

			// A null value is what Update returns while the widget is hidden.
			if (sample.Value == null) return;

			foreach (var child in Items.Select(a => a as IUpdatable<VorPackage>).IgnoreNulls())
			{
				child.Update(sample.Value);
			}
		}


		private async Task<VorPackage> Update()
		{
			// While hidden, nothing is read from the driver, and OnUpdate ignores the resulting
			// null.
			if (!IsVisible) return null;

			SArincChannelsVOR wordChannels;
			try
			{
				wordChannels = await _driver.ArincWordsVor();
			}
			catch (Exception)
			{
				// A failed word read falls back to empty channels. The three statistic reads below
				// are not guarded, so an exception from any of them ends this call without a
				// package.
				wordChannels = new SArincChannelsVOR(_lib);
			}
			var valueStat = await _driver.ArincWordValueStatistics();
			var intervalStat = await _driver.ArincWordIntervalStatisticsVor();
			// Only the VOR part of the transfer statistics is kept.
			var transferStat = (await _driver.ArincTransferStatistic()).Vor;

			return new VorPackage()
			{
				Channels = wordChannels,
				ValueStatisticsChannels = valueStat,
				IntervalStatisticsChannels = intervalStat,
				TransferStatisticShannels = transferStat
			};
		}

		protected override void OnViewLoaded(object view)
		{
			base.OnViewLoaded(view);
			UpdatePanelTemaplte(WidgetPanelType.StackPanelHorizontal);
		}

        protected override void IsForThisBlock(EConnectedBlocksEnum value)
		{
			// The widget is shown only when the connected block is Vor85_436. Any other block
			// hides it, which also stops the driver reads.
			IsVisible = value == EConnectedBlocksEnum.Vor85_436;
		}
	}
}

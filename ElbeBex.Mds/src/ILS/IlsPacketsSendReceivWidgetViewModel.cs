/*
 * Polls the ILS-85 driver on a one-second period and passes the result to three child panels: a
 * sender for outgoing ARINC-429 words and one receiving panel for each channel. A CallbackSampler
 * calls Update, which gathers the words and three kinds of statistics into one IlsPackage.
 * OnUpdate then hands that package to every child that implements IUpdatable<IlsPackage>, and each
 * receiving panel uses its own getter to pick out its channel. Driver reads only happen while the
 * widget is visible, and IsForThisBlock ties visibility to the connected block being ILS.
 */
using Caliburn.Micro;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using Net.Services.Mds;
using System;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;

namespace ElbeBex.Mds.ILS
{
    public class IlsPacketsSendReceivWidgetViewModel : WidgetWithBlockTypeUpdateViewModel
    {
        private readonly IMds _driver;
        private readonly ControlsGroupViewModel _channel1;
        private readonly ControlsGroupViewModel _channel2;
        private readonly iDeviceLibrary _lib;
        /// <summary>
        /// Passed as both timing arguments of the sampler below.
        /// </summary>
        private readonly TimeSpan _period = TimeSpan.FromSeconds(1);
        private readonly ControlsGroupViewModel _setToSend;

        public IlsPacketsSendReceivWidgetViewModel(IMds driver, Net.Services.IUddbNetService urb)
        {
            _driver = driver;
            _lib = urb.DeviceLibrary;
            Width = 12;
            DisplayName = "Слова ILS-85";

            var sampler = new CallbackSampler<IlsPackage>(_period, _period, Update);
            // Registered on Cancel so the sampler is disposed when the widget's cancellation
            // fires; the subscription on the next line is tied to the same token.
            Cancel.Register(() => { sampler?.Dispose(); });
            sampler.Subscribe(OnUpdate, Cancel);

            // Built only from the device library and given to the children before the first poll
            // arrives, so each panel has data to show from the start.
            var emptyWrods = new IlsPackage
            {
                Channels = new SArincChannelsILS(_lib),
                ValueStatisticsChannels = new SArincChannelsWordValueStatistics(_lib),
                IntervalStatisticsChannels = new SArincChannelsWordIntervalStatisticsILS(_lib),
                TransferStatisticShannels = new SArincTransferStatisticLoc(_lib),
            };

            _setToSend = new IlsWordSetToSendViewModel(driver, _lib);

            // Each channel panel gets a title getter and a slicing getter; the two panels differ
            // only in whether they read Channel1 or Channel2 from each of the four parts.
            _channel1 = new IlsWordReceivingSetViewModel(a => a.Channels.Channel1ItemProxyType().Title, a => new PackageForGroupUpdateIls
            {
                Words = a.Channels.Channel1,
                ValueStatistics = a.ValueStatisticsChannels.Channel1,
                IntervalStatistics = a.IntervalStatisticsChannels.Channel1,
                TransferStatistic = a.TransferStatisticShannels.Channel1
            });

            _channel2 = new IlsWordReceivingSetViewModel(a => a.Channels.Channel2ItemProxyType().Title, a => new PackageForGroupUpdateIls
            {
                Words = a.Channels.Channel2,
                ValueStatistics = a.ValueStatisticsChannels.Channel2,
                IntervalStatistics = a.IntervalStatisticsChannels.Channel2,
                TransferStatistic = a.TransferStatisticShannels.Channel2
            });

            // Activation order sets the child order: sender, then channel 1, then channel 2; the
            // seeding loop runs only after all three are activated.
            ActivateItem(_setToSend);
            ActivateItem(_channel1);
            ActivateItem(_channel2);
            // Children that are not IUpdatable<IlsPackage> become null in the cast and are skipped
            // by IgnoreNulls.
            foreach (var item in Items.Select(a => a as IUpdatable<IlsPackage>).IgnoreNulls())
                item.Update(emptyWrods);
        }

        private void OnUpdate(Sample<IlsPackage> sample)
        {
            // Error samples and the null that Update returns while hidden are dropped, so the
            // children keep the last package they were given.
            if (sample.IsError || sample.Value == null)
                return;
            foreach (var item in Items.Select(a => a as IUpdatable<IlsPackage>).IgnoreNulls())
                item.Update(sample.Value);
        }

        private async Task<IlsPackage> Update()
        {
            // No driver call is made while hidden; OnUpdate discards the null result.
            if (!IsVisible) return null;
            SArincChannelsILS wordChannels;
            // A failed word read is replaced by a package built from the library, so the panels
            // still receive statistics.
            try
            {
                wordChannels = await _driver.ArincWordsIls();
            }
            catch (Exception)
            {
                wordChannels = new SArincChannelsILS(_lib);
            }

            // The four reads run one after another, each awaited before the next starts.
            var valueStat = await _driver.ArincWordValueStatistics();
            var intervalStat = await _driver.ArincWordIntervalStatisticsIls();
            // Only the Loc part of the transfer statistics is kept for ILS.
            var transferStatistic = (await _driver.ArincTransferStatistic()).Loc;
            return new IlsPackage
            {
                Channels = wordChannels,
                ValueStatisticsChannels = valueStat,
                IntervalStatisticsChannels = intervalStat,
                TransferStatisticShannels = transferStatistic
            };
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            UpdatePanelTemaplte(WidgetPanelType.StackPanelHorizontal);
        }

        /// <summary>
        /// Visibility follows the connected block, and polling follows visibility: any block other
        /// than ILS hides the widget.
        /// </summary>
        protected override void IsForThisBlock(EConnectedBlocksEnum value)
        {
            IsVisible = value == EConnectedBlocksEnum.ILS;
        }
    }
}

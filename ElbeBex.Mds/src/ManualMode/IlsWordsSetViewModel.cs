/*
 * Polls the device for ILS ARINC words and their statistics and hands them to five word-set child
 * view models. The constructor builds an IlsPackage from empty library-backed channel objects and
 * pushes it to every child that implements IUpdatable<IlsPackage>, so children have values before
 * the first poll. UpdateReceiveSet is the fetch that the base class's sampler calls periodically.
 * It bundles words, value statistics, interval statistics and the Loc part of transfer statistics
 * into one package. OnNext keeps the view visible only while the connected block is ILS.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using ElbeBex.Mds.ILS;
using Net.Services.Mds;

namespace ElbeBex.Mds.ManualMode
{
    public class IlsWordsSetViewModel : WordsSetViewModel<IlsPackage>
    {
        private readonly iDeviceLibrary _lib;

        public IlsWordsSetViewModel(IAscd driver, iDeviceLibrary lib)
            : base(driver)
        {
            _lib = lib;

            this.DisplayName = @"Слова ILS-85";

            var packageInitial = new IlsPackage
                                     {
                                         Channels = new SArincChannelsILS(_lib),
                                         ValueStatisticsChannels = new SArincChannelsWordValueStatistics(_lib),
                                         IntervalStatisticsChannels =
                                             new SArincChannelsWordIntervalStatisticsILS(_lib),
                                         TransferStatisticShannels = new SArincTransferStatisticLoc(_lib)
                                     };

            this.ActivateItem(new Word017SetViewModel(driver.Driver, lib));
            this.ActivateItem(new Word033SetViewModel(driver.Driver, lib));
            this.ActivateItem(new Word105SetViewModel(driver.Driver, lib));
            this.ActivateItem(new Word173SetViewModel(driver.Driver, lib));
            this.ActivateItem(new Word174SetViewModel(driver.Driver, lib));

            foreach (var a in Items.Select(a => a as IUpdatable<IlsPackage>).IgnoreNulls())
            {
                a.Update(packageInitial);
            }
        }

        protected override async Task<IlsPackage> UpdateReceiveSet()
        {
            // Returning null makes the base sampler handler skip the update, so children keep
            // their last values while disabled, inactive or attached to another block.
            if (!IsEnabled ||
                !IsPolling ||
                ConnectedBlock != EConnectedBlocksEnum.Ils)
                return null;

            SArincChannelsILS wordChannels;

            // Only the word read falls back to an empty channel set; the three statistics reads
            // that follow have no such fallback.
            try
            {
                wordChannels = await Driver.Driver.ArincWordsIls();
            }
            catch (Exception)
            {
                wordChannels = new SArincChannelsILS(_lib);
            }

            var valueStat = await Driver.Driver.ArincWordValueStatistics();

            var intervalStat =
                await Driver.Driver.ArincWordIntervalStatisticsIls();

            var transferStat =
                await Driver.Driver.ArincTransferStatistic();

            return new IlsPackage
                       {
                           Channels = wordChannels,
                           ValueStatisticsChannels = valueStat,
                           IntervalStatisticsChannels = intervalStat,
                           TransferStatisticShannels = transferStat.Loc
                       };
        }

        public override void OnNext(EConnectedBlocksEnum value)
        {
            base.OnNext(value);

            // The base call stores the value first, so ConnectedBlock is already current when
            // visibility is computed.
            IsVisible = ConnectedBlock == EConnectedBlocksEnum.Ils;
        }
    }
}

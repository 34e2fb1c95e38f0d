/*
 * Polls the device for VOR ARINC words and their statistics and hands them to seven word-set child
 * view models. The constructor builds a VorPackage from empty library-backed channel objects and
 * pushes it to each child implementing IUpdatable<VorPackage>, so they show values before the
 * first poll. The base class's sampler calls UpdateReceiveSet periodically. It returns null unless
 * the view is enabled, polling is on and the connected block is VOR. Otherwise it reads words,
 * value statistics, interval statistics and transfer statistics in that order and bundles them.
 * OnNext shows the view only while VOR is connected.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using ElbeBex.Mds.VOR;
using Net.Services.Mds;

namespace ElbeBex.Mds.ManualMode
{
    public class VorWordsSetViewModel : WordsSetViewModel<VorPackage>
    {
        private readonly iDeviceLibrary _lib;

        public VorWordsSetViewModel(IAscd driver, iDeviceLibrary lib)
            : base(driver)
        {
            _lib = lib;

            this.DisplayName = @"Слова VOR-85";

            var packageInitial = new VorPackage()
                                     {
                                         Channels = new SArincChannelsVOR(_lib),
                                         ValueStatisticsChannels = new SArincChannelsWordValueStatistics(_lib),
                                         IntervalStatisticsChannels =
                                             new SArincChannelsWordIntervalStatisticsVOR(_lib),
                                         TransferStatisticShannels = new SArincTransferStatisticVor(_lib)
                                     };

            this.ActivateItem(new Word024SetViewModel(driver.Driver, lib));
            this.ActivateItem(new Word027SetViewModel(driver.Driver, lib));
            this.ActivateItem(new Word034SetViewModel(driver.Driver, lib));
            this.ActivateItem(new Word100SetViewModel(driver.Driver, lib));
            this.ActivateItem(new Word110SetViewModel(driver.Driver, lib));
            this.ActivateItem(new Word222SetViewModel(driver.Driver, lib));
            // Word 005 is activated last of the seven, after word 222.
            this.ActivateItem(new Word005SetViewModel(driver.Driver, lib));

            foreach (var a in Items.Select(a => a as IUpdatable<VorPackage>).IgnoreNulls())
            {
                a.Update(packageInitial);
            }
        }

        protected override async Task<VorPackage> UpdateReceiveSet()
        {
            if (!IsEnabled ||
                !IsPolling ||
                ConnectedBlock != EConnectedBlocksEnum.Vor)
                return null;

            SArincChannelsVOR wordChannels;

            // A failed word read yields an empty VOR channel set, so the statistics are still
            // fetched and delivered.
            try
            {
                wordChannels = await Driver.Driver.ArincWordsVor();
            }
            catch (Exception)
            {
                wordChannels = new SArincChannelsVOR(_lib);
            }

            // The value statistics read is shared with the ILS set; only the interval statistics
            // read is VOR-specific.
            var valueStat = await Driver.Driver.ArincWordValueStatistics();

            var intervalStat =
                await Driver.Driver.ArincWordIntervalStatisticsVor();

            var transferStat =
                await Driver.Driver.ArincTransferStatistic();

            return new VorPackage()
                       {
                           Channels = wordChannels,
                           ValueStatisticsChannels = valueStat,
                           IntervalStatisticsChannels = intervalStat,
                           TransferStatisticShannels = transferStat.Vor
                       };
        }

        public override void OnNext(EConnectedBlocksEnum value)
        {
            base.OnNext(value);

            // Runs after the base has stored the block, so visibility always reflects the latest
            // notification.
            IsVisible = ConnectedBlock == EConnectedBlocksEnum.Vor;
        }
    }
}

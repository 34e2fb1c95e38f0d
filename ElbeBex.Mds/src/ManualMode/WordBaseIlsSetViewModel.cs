/*
 * Extends the word set view model to take ILS packages: Update passes a whole package on to
 * children, while two getter fields, handed to receiver children by subclasses, cut out the
 * channel 1 or channel 2 data.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using CommonKit;
using ElbeBex.Mds.ILS;

namespace ElbeBex.Mds.ManualMode
{
    public class WordBaseIlsSetViewModel : WordBaseSetViewModel, IUpdatable<IlsPackage>
    {
        // ReSharper disable once SuspiciousTypeConversion.Global
        public void Update(IlsPackage value)
        {
            // Casting with as yields null for items not implementing IUpdatable<IlsPackage>;
            // IgnoreNulls is applied to that sequence before the package is forwarded.
            foreach (var f in Items.Select(a => a as IUpdatable<IlsPackage>).IgnoreNulls())
                f.Update(value);
        }

        public void WriteChanges(IlsPackage value)
        {
        }

        /// <summary>
        /// Field initializers run before any subclass constructor body, so this delegate is already
        /// set when the Word*SetViewModel constructors pass it on.
        /// </summary>
        protected Func<IlsPackage, PackageForGroupUpdateIls> Channel1Getter = (IlsPackage a) =>
            new PackageForGroupUpdateIls
            {
                Words = a.Channels.Channel1,
                ValueStatistics = a.ValueStatisticsChannels.Channel1,
                IntervalStatistics = a.IntervalStatisticsChannels.Channel1,
                TransferStatistic = a.TransferStatisticShannels.Channel1
            };

        protected Func<IlsPackage, PackageForGroupUpdateIls> Channel2Getter = (IlsPackage a) =>
            new PackageForGroupUpdateIls
            {
                Words = a.Channels.Channel2,
                ValueStatistics = a.ValueStatisticsChannels.Channel2,
                IntervalStatistics = a.IntervalStatisticsChannels.Channel2,
                TransferStatistic = a.TransferStatisticShannels.Channel2
            };
    }
}

/*
 * Base for VOR word sets. It passes each incoming VorPackage to every child that implements
 * IUpdatable<VorPackage>, and it offers two getters that cut a package down to one channel's words
 * and statistics.
 */
using System.Linq;
using CommonKit;
using ElbeBex.Mds.VOR;

namespace ElbeBex.Mds.ManualMode
{
    public class WordBaseVorSetViewModel : WordBaseSetViewModel, IUpdatable<VorPackage>
    {
        #region IUpdatable

        public void Update(VorPackage value)
        {
            foreach (var a in Items.Select(a => a as IUpdatable<VorPackage>).IgnoreNulls())
            {
                a.Update(value);
            }
        }

        /// <summary>
        /// Does nothing, so packages only flow inward to the children.
        /// </summary>
        public void WriteChanges(VorPackage value)
        {
        }

        #endregion

        /// <summary>
        /// Builds a new PackageForGroupUpdateVor on each call from the Channel1 member of each of
        /// the package's four channel sets.
        /// </summary>
        protected global::System.Func<VorPackage, PackageForGroupUpdateVor> Channel1Getter =
            a => new PackageForGroupUpdateVor()
                     {
                         Words = a.Channels.Channel1,
                         ValueStatistics = a.ValueStatisticsChannels.Channel1,
                         IntervalStatistics = a.IntervalStatisticsChannels.Channel1,
                         TransferStatistic = a.TransferStatisticShannels.Channel1
                     };

        /// <summary>
        /// Same as Channel1Getter but reads each set's Channel2 member.
        /// </summary>
        protected global::System.Func<VorPackage, PackageForGroupUpdateVor> Channel2Getter =
            a => new PackageForGroupUpdateVor()
                     {
                         Words = a.Channels.Channel2,
                         ValueStatistics = a.ValueStatisticsChannels.Channel2,
                         IntervalStatistics = a.IntervalStatisticsChannels.Channel2,
                         TransferStatistic = a.TransferStatisticShannels.Channel2
                     };
    }
}

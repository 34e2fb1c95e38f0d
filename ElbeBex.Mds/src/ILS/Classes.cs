/*
 * Three data holders carry the ILS readings at three widths. IlsPackage holds both channels of
 * words together with their value, interval and transfer statistics, as polled in one go.
 * PackageForGroupUpdateIls holds one channel's slice of those same four parts, and
 * PackageForWordUpdate<T> holds a single word with its own statistics. The widget fills an
 * IlsPackage, and a getter for each channel cuts it into a group package.
 */
using Net.Services.ASCD;
using Net.Services.Mds;

namespace ElbeBex.Mds.ILS
{
    public class IlsPackage
    {
        public SArincChannelsILS Channels { get; set; }
        public SArincChannelsWordValueStatistics ValueStatisticsChannels { get; set; }
        public SArincChannelsWordIntervalStatisticsILS IntervalStatisticsChannels { get; set; }
        public SArincTransferStatisticLoc TransferStatisticShannels { get; set; }
    }

    public class PackageForGroupUpdateIls
    {
        public SArincWordsILS Words { get; set; }
        public SArincWordValueStatistics ValueStatistics { get; set; }
        public SArincWordIntervalStatisticsILS IntervalStatistics { get; set; }
        public SArincChannelTransferStatsLoc TransferStatistic { get; set; }
    }
    
    public class PackageForWordUpdate<T>
    {
        public T Word { get; set; }
        public SValueStatistics ValueStatistics { get; set; }
        public SIntervalStatistics IntervalStatistics { get; set; }
        public SArincNumberWordStats TransferStatistic { get; set; }
    }
}

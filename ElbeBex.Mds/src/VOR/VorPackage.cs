/*
 * Carrier types for VOR data read from the driver. VorPackage holds one poll's words and
 * statistics for both channels. PackageForGroupUpdateVor holds one channel's slice of that poll.
 * PackageForWordUpdate pairs a single word with its own value, interval and transfer statistics.
 */
using Net.Services.ASCD;

namespace ElbeBex.Mds.VOR
{
	public class VorPackage
	{
		public SArincChannelsVOR Channels { get; set; }

		public SArincChannelsWordValueStatistics ValueStatisticsChannels { get; set; }

		public SArincChannelsWordIntervalStatisticsVOR IntervalStatisticsChannels { get; set; }

		public SArincTransferStatisticVor TransferStatisticShannels { get; set; }
	}

	public class PackageForGroupUpdateVor
	{
		public  SArincWordsVOR Words { get; set; }

		public SArincWordValueStatistics ValueStatistics { get; set; }

		public SArincWordIntervalStatisticsVOR IntervalStatistics { get; set; }

		public SArincChannelTransferStatsVor TransferStatistic { get; set; }
	}
	
	public class PackageForWordUpdate<T>
	{
		public T Word;

		public SValueStatistics ValueStatistics;

		public SIntervalStatistics IntervalStatistics;

		public SArincNumberWordStats TransferStatistic { get; set; }
	}
}

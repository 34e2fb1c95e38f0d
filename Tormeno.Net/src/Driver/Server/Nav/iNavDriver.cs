/*
 * Declares the parts a navigation driver is assembled from: Peleng records polled from a provider,
 * a receiver info source and a table mapping channels to frequencies, each plugged in through a
 * settable property of iNavDriver.
 */
using System.Collections.Generic;
using Tormeno.Net.Gears;
using Tormeno.Net.Driver.RCU;

namespace Tormeno.Net.Driver.Server.Nav
{
	public struct Peleng
	{
		public uint frequency;
		public float angle;
		/// <summary>
		/// channel is a byte (0 to 255) and level an sbyte (-128 to 127), so values outside those
		/// ranges cannot be stored here.
		/// </summary>
		public byte channel;
		public sbyte level;
	}

	public struct ChannelTableItem
	{
		public int ChannelID;
		public uint Frequency;
	}

	public interface iReceiverInfo
	{
		int VID { get; }
		int PelengInterfaceVersion { get; }
		uint Straw { get; }
	}

	public interface iPelengProvider
	{
		ComplexStatus.eRating Rating { get; }
		ComplexStatus.eComplexState State { get; }
		IEnumerable<Peleng> poll();
	}

	public interface iNavDriver
	{
		iReceiverInfo InfoProvider { get; set; }
		iPelengProvider PelengProvider { get; set; }
		IEnumerable<ChannelTableItem> ChannelTableProvider { get; set; }
	}
}

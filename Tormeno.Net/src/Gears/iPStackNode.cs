/*
 * Declares small shared contracts: a chained name resolver, a vote tally with counts and a ratio,
 * link state tracking, and a packet tracer with rx and tx hooks.
 */
using System;

namespace Tormeno.Net.Gears
{
	public interface iInterpolatorContext
	{
		/// <summary>
		/// Parent is settable, so contexts can be chained. tryResolve reports success through its
		/// bool return and the found text through its out string.
		/// </summary>
		iInterpolatorContext Parent { get; set; }
		bool tryResolve(string name, out string result);
	}

	public interface iVote
	{
		void Accept();
		void Reject();

		bool Accepted { get; }
		bool Rejected { get; }
		bool Unknown { get; }

		Int32 VoteCount { get; }
		Int32 RejectCount { get; }
		Int32 AcceptCount { get; }
		Single Ratio { get; }

		// Renew statistic
		void clear();
	}





	public enum eLinkState
	{
		Offline,
		Online,
		Degradation
	}

	public interface iPacketTracer
	{
		void rx(iPacket pkt);
		void tx(iPacket pkt);
	}

	public interface iLinkState
	{
		eLinkState State { get; }
		event Action<iLinkTracker> onStateChanged;
	}

	public interface iLinkTracker : iLinkState
	{
		void reset();
		void ok();
		void fail(ResultCode rc);
		void fail();
	}

}

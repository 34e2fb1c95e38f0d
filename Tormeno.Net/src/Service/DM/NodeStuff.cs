/*
 * Static helpers that turn an old and a new value into a DMRating for the tree's leaves, map a
 * configured fail action to a rating, and build a node's dotted full name by walking up its
 * parents.
 */
using System;
using System.Linq;
using System.Text;

namespace Tormeno.Net.Service.DM
{
	public static class NodeStuff
	{
		public static DMRating ConstNormHandler<T>(T a, T b)
		{
			return DMRating.Norm;
		}

		public static DMRating BoolHandler(bool fail, DMConf.FailAction cfg)
		{
			if (!fail)
				return DMRating.Norm;

			return cfg.asDMRank();
		}

		public static DMRating LinkStateHandler(LinkState o, LinkState n)
		{
			if (n.Equals(LinkState.Online))
				return DMRating.Norm;
			else if (n.Equals(LinkState.Degradation))
				return DMRating.Warn;
			else
				return DMRating.Alarm;
		}

		public static DMRating RangeHandler(double val, Range range, DMConf.FailAction cfg = DMConf.FailAction.Alarm)
		{
			if (range.hit(val))
				return DMRating.Norm;

			return cfg.asDMRank();
		}

		/// <summary>
		/// Any state other than On is rated Unknown, not as a fault.
		/// </summary>
		public static DMRating ComplexStateHandler(ComplexState old, ComplexState news)
		{
			if (!news.Equals(ComplexState.On))
				return DMRating.Unknown;

			return DMRating.Norm;
		}

		public static DMRating ComplexModeHandler(Mode old, Mode news)
		{
			if (news.Equals(Mode.RemoteControl))
				return DMRating.Norm;
			else if (news.Equals(Mode.Service))
				return DMRating.Warn;
			else
				return DMRating.Alarm;
		}

		/// <summary>
		/// Fail and Alarm both give Alarm. A value that matches none of the four cases falls
		/// through to Unknown.
		/// </summary>
		public static DMRating ComplexRatingHandler(Rating old, Rating news)
		{
			if (news.Equals(Rating.Ok))
				return DMRating.Norm;
			else if (news.Equals(Rating.Warn))
				return DMRating.Warn;
			else if (news.Equals(Rating.Fail))
				return DMRating.Alarm;
			else if (news.Equals(Rating.Alarm))
				return DMRating.Alarm;

			return DMRating.Unknown;
		}

		/// <summary>
		/// Ignore gives Norm, Warn and Alarm map to themselves, and any other value stays Unknown.
		/// </summary>
		public static DMRating asDMRank(this DMConf.FailAction self)
		{
			DMRating ret = DMRating.Unknown;

			switch(self)
			{
				case DMConf.FailAction.Ignore: ret = DMRating.Norm; break;
				case DMConf.FailAction.Warn: ret = DMRating.Warn; break;
				case DMConf.FailAction.Alarm: ret = DMRating.Alarm; break;
			}

			return ret;
		}

		public static string buildFullName(this iNode self)
		{
			var ret = new System.Text.StringBuilder();
			getFullName(self, ret);
			return ret.ToString();
		}

		/// <summary>
		/// Recurses to the root first, so names come out in order from root to leaf. For example, a
		/// root named svc with child dev and leaf t gives svc.dev.t.
		/// </summary>
		private static void getFullName(iNode n, StringBuilder dst)
		{
			if (n.Parent == null)
			{
				dst.Append(n.Name);
				return;
			}

			getFullName(n.Parent, dst);

			dst.Append('.').Append(n.Name);
		}
	}
}

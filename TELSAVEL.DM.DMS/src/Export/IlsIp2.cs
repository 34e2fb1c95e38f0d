/*
 * Exports the state of configured device groups as text records through an export port, one group
 * per send in round-robin order. load picks the configured groups present in the model, tick paces
 * sends so each group goes out about once per Conf.UpdateTime while the port is online and ready,
 * and send writes one group record followed by one record per device. Port state drives Reason,
 * which is mirrored into a diagnostic cause.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Tormeno.Net;
using Tormeno.Net.Libs;
using Tormeno.Net.Ports;
using Tormeno.Net.Service.DM;
using Tormeno.Net.Service.Diag.Server;
using TELSAVEL.DM.DMS.Export;
using TELSAVEL.DM.DMS.Export.Port;
using static System.Math;

namespace TELSAVEL.DM.DMS.Export
{
	public class IlsIp2 : iIlsExporter
	{
		/// <summary>
		/// Milliseconds since the last send, reset when tick starts one.
		/// </summary>
		private int                  timer = 0;
		private int                  group_index = 0;
		private IPReason             reason;
		private Tormeno.Net.Desc.Instance        cause_reason = null;
        /// <summary>
        /// Configured (order, group) pairs kept by load; the key is sent as the group's order
        /// value.
        /// </summary>
        private List<KeyValuePair<int, eGroup>> groups = new List<KeyValuePair<int, eGroup>>();
		
		public IlsIp2(ExportManager emgr, IP2Conf conf, iExportPort port)
		{
			Conf        = conf;
			Port        = port;
			ExportManager       = emgr;
			
			Diagnostic  = ExportManager.DM.DiagServer.Map.getCause("dcExport", string.Format("IPEx{0}", conf.ID));
			Diagnostic.Disabled = false;
			Reason      = IPReason.Offline;
			// Groups are taken once, here; groups that appear in the model later are not exported.
			load();
		}
		
		public   void  Dispose()
		{
			Port = null;
		}

		public ExportManager                  ExportManager     {get;}
		public iExportPort                  Port              {get; private set;}
		public int                          ID                => Conf.ID;
		public string                       Title             => Conf.Port.Title;

		public IP2Conf                  Conf      {get;}
		public bool                         Online    => Port.Online;

		public Tormeno.Net.Service.Diag.Server.Cause     Diagnostic  {get;}
		public IPReason                     Reason    {
			get {return reason;}
			set {
				if (value == reason)
					return;
				reason = value;
				if (Diagnostic != null) {
					// The reason instance is created once and reused for every later change.
					if (cause_reason == null)
						cause_reason = Diagnostic.Reason.Class.instantiate();
					cause_reason.Value = (int)reason;
					Diagnostic.change(reason == IPReason.Ok ? Tormeno.Net.Service.Diag.eCauseState.Ok : Tormeno.Net.Service.Diag.eCauseState.Alarm, cause_reason, false);
				}
		}	}
		
		public void  groupStatusUpdated(Group g)
		{
		}

		public void  objectRankUpdated(Object ob)
		{
		}

		public void  tick(int dt)
		{
			timer += dt;
			if (Port != null  &&  Port.Online) {
				// Each group gets UpdateTime divided by the group count, so a full cycle takes
				// about UpdateTime: with 10000 ms and 4 groups a send starts once timer passes
				// 2500. Max avoids dividing by zero when no groups were loaded.
				if (timer > Conf.UpdateTime / Max(groups.Count, 1)  &&  Port.IsReadyToSend) {
					timer = 0;
					send();
					Reason = IPReason.Ok;
				}
			} else {
				Reason = IPReason.Offline;
			}
		}

		private bool  send()
		{
			if (groups.isEmpty())
				return true;
			if (group_index >= groups.Count)
				group_index = 0;

			var g_i = groups[group_index].Value;
			var order = groups[group_index].Key;
			var obj = ExportManager.DM.Model.getNode((int)g_i, -1) as Group;
			// The index is advanced past a group that has left the model, so the other groups
			// still get their slots.
			if (obj == null) {
				group_index++;
				return false;
			}
			
			var b = new StringBuilder(1024);
			
			string g_name = clampLength(obj.Name, 16);

			pushGroup(g_name, order, getRatingValue(obj.IntegralRating, obj.Active), b);

			int o_inx = 0;
			foreach (var o in obj.DMGroup.Devices)
			{
				pushObject(clampLength(o.Name, 16), g_name, o_inx, getRatingValue(o.IntegralRating.asDMRank(), o.Active), b);
				o_inx++;
			}
			
			// On a refused send the index stays, so the same group is retried in the next slot.
			if (!Port.trySend(b.ToString()))
				return false;
			Console.WriteLine(b.ToString());
			
			group_index++;
			return true;
		}

		/// <summary>
		/// Strings of max_length or more are cut to max_length-1 characters: with 16, a 16- or
		/// 20-character name becomes 15 characters, while a 15-character name is kept.
		/// </summary>
		private string  clampLength(string v, int max_length)
		{
			if (v.Length >= max_length)
				return v.Substring(0, Min(max_length-1, v.Length));
			return v;
		}

		private void  pushGroup(string group, int order, string rating, StringBuilder dst)
		{
			// Each record is framed by a leading newline and a trailing carriage return.
			dst.Append('\n')
			   .Append("GroupState:{group:\"").Append(group).Append("\",order:").Append(order).Append(",state:").Append(rating).Append('}')
			   .Append('\r');
		}

		private void  pushObject(string obj, string group, int order, string rating, StringBuilder dst)
		{
			dst.Append('\n')
				.Append("ObjectState:{object:\"").Append(obj).Append("\",group:\"").Append(group).Append("\",order:").Append(order).Append(",state:").Append(rating).Append('}')
				.Append('\r');
		}

		private string getRatingValue(DMRating rating, bool active)
		{
			// An inactive node reports off whatever its rating; rating values outside the four
			// cases throw.
			if (!active)
				return "off";
			switch (rating.Value)
			{
				case DMRating.eDMRating.Norm:    return "norm";
				case DMRating.eDMRating.Warn:  return "warn";
				case DMRating.eDMRating.Alarm: return "alarm";
				case DMRating.eDMRating.Unknown:  return "unkn";
			}
			throw new ArgumentOutOfRangeException();
		}
		
		private void  load()
		{
			if (ExportManager.DM.Model == null)
				return;
			foreach (var kv in Conf.Directions)
			{
				// Entries mapped to eGroup.None or to a node absent from the model are skipped; a
				// null model leaves groups empty, and send then does nothing.
				if (kv.Value != eGroup.None && ExportManager.DM.Model.getNode((int)kv.Value, -1) != null)
					groups.Add(kv);
			}
		}
	}
}

using System;
using Tormeno.Net;
using Tormeno.Net.Service;
using Tormeno.Net.Service.DM;
using Tormeno.Net.Service.Diag.Server;
using TELSAVEL.DM.DMS.Export;
using TELSAVEL.DM.DMS.Export.Port;

namespace TELSAVEL.DM.DMS.Export
{
	public class IlsIp1 : iIlsExporter, Tormeno.Net.iSyncObject
	{
		private int                  timer = 0; // Таймер отправки
		private IPReason             reason;
		private Tormeno.Net.Desc.Instance        cause_reason = null;
	
		public IlsIp1(ExportManager mgr, IPConf conf, iExportPort port)
		{
			Conf        = conf;
			Port        = port;
			ExportManager       = mgr;
			
			Diagnostic  = this.ExportManager.DM.DiagServer.Map.getCause("dcExport", "IP" + conf.ID);
			Diagnostic.Disabled = false;
			Reason      = IPReason.Offline;
		}
		
		public   void  Dispose()
		{
			Port = null;
		}

		public iExportPort                        Port              {get; private set;}
		public ExportManager                                ExportManager     {get;}
		public int                                ID                => Conf.ID;
		public string                             Title             => Conf.Port.Title;
		public Tormeno.Net.Service.Diag.Server.Cause           Diagnostic  {get;}
		public IPConf                             Conf				{get;}
		public DMRating?                          DirectionA		{get; private set;}
		public DMRating?                          DirectionB		{get; private set;}
		public bool                               Online            => Port.Online;
		public IPReason Reason {
			get {return reason;}
			set {
				if (value == reason)
					return;
				reason = value;
				if (Diagnostic != null) {
					if (cause_reason == null)
						cause_reason = Diagnostic.Reason.Class.instantiate();
					cause_reason.Value = (int)reason;
					Diagnostic.change(reason == IPReason.Ok ? Tormeno.Net.Service.Diag.eCauseState.Ok : Tormeno.Net.Service.Diag.eCauseState.Alarm, cause_reason, false);
				}
			}
		}
			
		public void  groupStatusUpdated(Group g)
		{
			// A group can match both directions, and then both are updated.
			if (g.ID == (int)Conf.DirectionA) {
				if (!g.Active)
					DirectionA = null;
				else
					DirectionA = g.IntegralRating;
			}
			if (g.ID == (int)Conf.DirectionB) {
				if (!g.Active)
					DirectionB = null;
				else					
					DirectionB = g.IntegralRating;
			}
		}
		
		public void  objectRankUpdated(Object ob)
		{
		}

		public void  tick(int dt)
		{
			timer += dt;
			if (Port != null && Port.Online) {
				if (timer > Conf.UpdateTime  &&  Port.IsReadyToSend)
					if (send()) {
						timer = 0;
						Reason = IPReason.Ok;
					}
			} else {
				Reason = IPReason.Offline;
			}
		}

		private bool  send()
		{
			var b = new System.Text.StringBuilder(32);
			b.Append('\n');
			b.Append("IP:{");
			b.Append("d1:"); pushRating(b, DirectionA);
			b.Append(",d2:"); pushRating(b, DirectionB);
			b.Append("}");
			b.Append('\r');
			return Port.trySend(b.ToString());
		}

		private void  pushRating(System.Text.StringBuilder st, DMRating? r)
		{
			// An empty direction, either never reported or inactive, is sent as "off".
			if (!r.HasValue) {
				st.Append("off");
				return;
			}
			switch (r.Value.Value) {
				case DMRating.eDMRating.Norm:    st.Append("ok");    break;
				case DMRating.eDMRating.Warn:  st.Append("warn");  break;
				case DMRating.eDMRating.Unknown:  st.Append("unkn");  break;
				case DMRating.eDMRating.Alarm: st.Append("error"); break;
				default:
					// Any rating outside the four known values throws.
					throw new ArgumentOutOfRangeException();
			}
		}
	}
}

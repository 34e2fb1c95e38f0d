/*
 * Sends direction-finder bearings and a summary state as text records over an export port.
 * updateState and updateLink fold ratings and link loss into one of three states and send only on
 * a change, while updateBearing sends each bearing. tick re-sends the current state when nothing
 * has gone out for PingTimeout ms or no state for StateTimeout ms, and once a second updates
 * Reason from the port's online status.
 */
using Tormeno.Net;
using Tormeno.Net.Log;
using Tormeno.Net.Ports;
using Microsoft.CSharp.RuntimeBinder;
using Tormeno.Net.Service.DM;
using System.Globalization;
using System.Text;
using TELSAVEL.DM.DMS.Export.Port;
using TELSAVEL.DM.DMS.Nav;

namespace TELSAVEL.DM.DMS.Export
{
	public class RDFIP : iNavExporter
	{
		/// <summary>
		/// A freshly built NumberFormatInfo uses '.' as the decimal separator, so numbers don't
		/// follow the machine culture.
		/// </summary>
		public static readonly NumberFormatInfo NumberFormat = new NumberFormatInfo();

		private enum eRdfState
		{
			ok    = 0,
			alarm = 1,
			unkn  = 2
		}

		private int                  ping_timer = 0;
		private int                  state_timer = 0;
		private int                  timer1s   = 0;
		private eRdfState            rdf_state = eRdfState.ok;
		private IPReason             reason;
		private Tormeno.Net.Desc.Instance        cause_reason = null;

		public RDFIP(ExportManager emgr, iExportPort port, NavRdfIPConf conf)
		{
			ExportManager            = emgr;
			Port                     = port;
			Conf					 = conf;
			PingTimeout              = 1000;
			StateTimeout             = 10000;
			NumberFormat.CurrencyDecimalSeparator = ".";
			
			Diagnostic = ExportManager.DM.DiagServer.Map.getCause("dcExport", string.Format("RDFIP{0}", conf.ID));
			Diagnostic.Disabled = false;
			Reason = IPReason.Offline;
		}
		
		public void  Dispose() {
			Port = null;
		}
		
		public int                          PingTimeout      {get; set;}
		public int                          StateTimeout     {get; set;}
		public ExportManager                ExportManager    {get;}
		
		public NavRdfIPConf                  Conf             {get;}
		public eNavSource                   Source           => Conf.Source;
		public iExportPort                  Port             {get; private set;}
		public int                          ID               => Conf.ID;
		public string                       Title            {get; set;}
		public Tormeno.Net.Service.Diag.Server.Cause Diagnostic  {get;}
		public IPReason                     Reason    {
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

		public void tick(int dt) {
            timer1s -= dt;
            if (timer1s <= 0)
            {
                timer1s = 1000;
                Reason = (Port != null && Port.Online) ? IPReason.Ok : IPReason.Offline;
            }
            
            ping_timer  += dt;
			state_timer += dt;
			// Bearings reset only ping_timer, so with steady bearings the state still goes out
			// every StateTimeout (10 s by default); with no traffic, every PingTimeout (1 s).
			if (ping_timer >= PingTimeout || state_timer >= StateTimeout)
				sendState(rdf_state);
		}
			
		public void  updateBearing(eNavigationEvents eve, int freq, float angle, int channel)
		{
			if (eve == eNavigationEvents.Fall)
				return;
			sendPeleng(freq, angle, channel);
		}

		public void  updateState(Rating rating, ComplexState state)
		{
			// Ok and Warn both map to ok; a rating that is neither ok, warn nor unknown becomes
			// alarm.
			if (rating.isOk || rating.isWarn)
				setState(eRdfState.ok);
			else
			if (rating.isUnknown)
				setState(eRdfState.unkn);
			else
				setState(eRdfState.alarm);
		}

		public void  updateLink(LinkState link)
		{
			// Only loss of link changes the state; other link values leave it as it is.
			if (link.Value == LinkState.eLinkState.Offline)
				setState(eRdfState.unkn);
		}

		private bool  sendState(eRdfState st)
		{
			// With the port offline the timers are not reset, so tick calls again on every tick
			// and the state goes out on the first tick after the port comes online.
			if (Port == null || !Port.Online)
				return true;
			
			
			// The enum name is written as is, e.g. RDF734State{state:alarm}.
			if (Port.trySend($"\nRDF734State{{state:{st}}}\r")) {
				ping_timer  = 0;
				state_timer = 0;
				return true;
			}
			return false;
		}
		
		private bool  sendPeleng(int frequency, float peleng, int group)
		{
			if (Port == null || !Port.Online)
				return true;
			var b = new StringBuilder(64);
			// Example: frequency 121500000 Hz gives freq:"121.50", and channel 3 gives group:8 as
			// a bit mask; channels from 16 up cast to 0.
			b.Append('\n')
				.Append("RDF734Data{peleng:\"").Append(peleng.ToString("F1", NumberFormat))
				.Append("\" freq:\"").Append((frequency / 1e+6).ToString("F2", NumberFormat))
				.Append("\" group:").Append((ushort)(1 << group))
				.Append("}")
				.Append('\r');
			if (Port.trySend(b.ToString())) {
				ping_timer = 0;
				return true;
			}
			return false;
		}

		private void  setState(eRdfState st)
		{
			if (rdf_state == st)
				return;
			rdf_state = st;
			sendState(rdf_state);
		}
		
		public override string ToString() => "RDF IP";
	}
}

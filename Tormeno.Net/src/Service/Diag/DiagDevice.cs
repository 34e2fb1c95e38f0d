/*
 * Wraps a DiagEndPoint as a per-client diagnostic device handle. Events raised by the endpoint are
 * raised again with this handle as the sender, and most state is read straight from the endpoint.
 * The refresh time starts as the service's RefreshTimeout and is sent to the endpoint only when it
 * changes. Dispose unhooks the event, returns the handle to the endpoint and clears Host, after
 * which the null-aware members report null, false or 0.
 */
using Tormeno.Net.Gears;

namespace Tormeno.Net.Service.Diag {
    public class DiagDevice : iDiagDevice, System.IDisposable {
        public DiagDevice(DiagEndPoint host) {
            Host = host;
            refresh_time = host.Service.RefreshTimeout;
            Host.onEvent += Host_onEvent;
        }

        private void Host_onEvent(DiagEndPoint sender, eDiagDeviceEvent eve) {
            onEvent?.Invoke(this, eve);
        }

        public DiagnosticService Service => Host?.Service;

        public DiagEndPoint Host { get; private set; }

        public iNetAddress Address => Host?.Address;

        public Map Map => Host?.Map;

        /// <summary>
        /// Local copy that lets the setter skip the endpoint call when the value is unchanged;
        /// setting 500 twice calls updateRefreshTime once.
        /// </summary>
        int refresh_time;
        public int RefreshTime
        {
            get => refresh_time;
            set
            {
                if (refresh_time == value) return;
                refresh_time = value;
                Host?.updateRefreshTime(value);
            }
        }

        public bool refresh() => Host?.refresh() ?? false;

        public event System.Action<iDiagDevice, eDiagDeviceEvent> onEvent;

        public bool Online => Host != null && Host.LinkState.State == eLinkState.Online;

        public int PollTimer => Host?.PollTimer ?? 0;

        public void Dispose() {
            if (Host == null) return;

            Host.onEvent -= Host_onEvent;
            Host.disposeHandle(this);
            Host = null;
        }

        /// <summary>
        /// RemoteFilter and ToString read Host without a null check, so they need a live endpoint,
        /// that is, one not yet disposed.
        /// </summary>
        public Filter RemoteFilter => Host.Filter;

        public override string ToString() {
            var sb = new System.Text.StringBuilder();
            sb.Append(Host.Address);
            sb.Append(' ');

            string name = null;

            // A VID of 0 skips the library lookup, and the text then reads as the address followed
            // by "Unknown".
            if (Host.VID != 0) {
                var dev = Host.Service.Net.Library.getDevice(Host.VID);
                if (dev != null) name = dev.Name;
            }

            sb.Append(name ?? "Unknown");

            return sb.ToString();
        }
    }
}

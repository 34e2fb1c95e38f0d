/*
 * Holds the live diagnostic state of one device, with a ChannelInstance per model channel stored
 * in a 32-slot array indexed by channel ID. As the decoder's cause receiver, push routes each
 * decoded cause record to its CauseInstance and queues the cause if its Updated flag is set. tick
 * then raises onUpdate with that batch and clears the flags. Setting EndPoint subscribes to its
 * link-state events, so going offline resets every cause to Unknown. Dispose, or setting EndPoint
 * to null, unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Tormeno.Net.Desc;
using Tormeno.Net.Libs;

namespace Tormeno.Net.Service.Diag
{
    public class Map : Decoder.iCauseReceiver, iSyncObject, IDisposable
    {
        public static Map make(Library lib, int vid)
        {
            var desc = lib.getDevice(vid);
            if (desc == null)
                return null;

            // Builds a map for a device in the library with no end point attached, or returns null
            // for an unknown VID. Link tracking starts only once EndPoint is set.
            return new Map(desc, null);
        }

        public Map(Model.Device dev, DiagEndPoint ep = null)
        {
            Description = dev;
            EndPoint = ep;
            foreach(var e in dev.Channels)
            {
                // Each channel's key becomes its array slot, so channel IDs must lie in 0..31.
                this.channels[e.Key] = new ChannelInstance( e.Value);
            }

            updated = false;
        }

        void onLinkStateChanged(Gears.iLinkTracker tracker)
        {
            for (int i = 0; i < channels.Length; ++i)
            {
                if (channels[i] == null) continue;
                // Every link state other than Offline counts as online.
                foreach (var c in channels[i].Causes) c.updateDeviceLinkStatus(tracker.State != Gears.eLinkState.Offline);
            }
        }

        public void Dispose()
        {
            if (this.EndPoint != null)
            {
                this.EndPoint.LinkState.onStateChanged -= onLinkStateChanged;
            }
            EndPoint = null;
        }

        public Model.Device Description { get; }
        private DiagEndPoint end_point;
        public DiagEndPoint EndPoint
        {
            get { return this.end_point; }
            set
            {
                // Returning early for the same end point keeps the handler from being subscribed
                // twice.
                if (this.end_point == value)
                    return;
                if (this.end_point != null)
                {
                    this.end_point.LinkState.onStateChanged -= onLinkStateChanged;
                }
                this.end_point = value;
                if (this.end_point != null)
                {
                    this.end_point.LinkState.onStateChanged += onLinkStateChanged;
                }
            }
        }

        private ChannelInstance[] channels = new ChannelInstance[32];
        public IEnumerable<ChannelInstance> Channels
        {
            get
            {
                foreach (var e in channels)
                    if (e != null)
                        yield return e;
            }
        }
        public ChannelInstance getChannel(int id)
        {
            // IDs of 32 or more return null instead of indexing past the array.
            if (id >= channels.Length)
                return null;
            return channels[id];
        }
        public ChannelInstance getChannel(string name)
        {
            return channels.FirstOrDefault(c => c != null && c.Type.Name == name);
        }

        public CauseInstance getCause(int channel_id, int cause_id)
        {
            var ch = getChannel(channel_id);
            if (ch == null)
                return null;
            return ch.getCause(cause_id);
        }

        public CauseInstance getCause(string channel_name, string cause_name)
        {
            var ch = getChannel(channel_name);
            if (ch == null)
                return null;
            return ch.getCause(cause_name);
        }

        public CauseInstance getCause(Model.Cause c)
        {
            if (c == null)
                return null;
            var ch = getChannel(c.Channel.ID);
            if (ch == null)
                return null;
            return ch.getCause(c.ID);
        }

        public event Action<Map, IReadOnlyCollection<CauseInstance>> onUpdate;

        public int filter(iFilter f, List<CauseInstance> dest)
        {
            int result = 0;
            var cf = f.ChannelsMap;
            for (int c = 0; c < channels.Length; ++c)
            {
                // ChannelsMap is a bitmask in which bit c selects channel c. For example, 0b101
                // selects channels 0 and 2; selected but empty slots are skipped.
                if ((cf & (1 << c)) == 0)
                    continue;
                if (channels[c] == null)
                    continue;
                result += channels[c].filter(f, dest);
            }
            return result;
        }

        private bool updated;
        private List<CauseInstance> updated_list = new List<CauseInstance>(100);

        /// <summary>
        /// Does nothing when no cause was queued since the last tick. Flags are cleared only after
        /// onUpdate returns, so handlers still see Updated set.
        /// </summary>
        public void tick(int dt)
        {
            if (updated_list.Count == 0)
                return;
            if (onUpdate != null) onUpdate(this, updated_list);
            foreach (var i in updated_list) i.Updated = false;
            updated_list.Clear();
        }

        bool Decoder.iCauseReceiver.push(int channel, int cause, eCauseState state, bool disabled, SerialStream data, int data_length)
        {
            var c = this.getCause(channel, cause);
            // A record for an unknown channel or cause is reported as successful, without reading
            // its data.
            if (c == null)
                return true;
            var r = c.update(state, disabled, data, data_length);
            if (c.Updated)
                updated_list.Add(c);
            // Passes on whether the cause consumed exactly its declared data length.
            return r;
        }
    }
}

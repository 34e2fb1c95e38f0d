/*
 * Keeps one auto-recovering telemetry profile per probe device on a probe service and relays each
 * profile's messages and errors to its own subscribers. DMProbeDeviceConf.parse turns a textual
 * device entry into a NetPath and a topic bit mask. The four-argument add takes those, finds or
 * creates the device on the service, and wraps a GeneralProfileWizard in a ProfileKeeper. The
 * net's onTick event drives every keeper through tick until Dispose unsubscribes it. remove finds
 * a keeper again by its device's mail path.
 */
using Tormeno.Net;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Log;
using TELSAVEL.Net.Services.Probe.Driver;
using TELSAVEL.Net.Services.Probe.Lib;
using TELSAVEL.Net.Services.Probe.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELSAVEL.Net.Services.Probe
{
    /// <summary>
    /// Конфигурация probe-устройств
    /// </summary>
    public class DMProbeDeviceConf
    {
        public string Path;
        public int? VID;
        public string TopicsList;
        public eAirPolicy? AirPolicy;

        /// <summary>
        /// Fills VID with 0 and AirPolicy with GreenLevel in place, so the casts in
        /// add(DMProbeDeviceConf) never see null. Each named topic sets bit topic.ID of the map:
        /// for example, topics with IDs 0 and 3 give 0b1001 = 9. Throws ArgumentException for
        /// topics given without a VID, for an unknown VID or topic name, and for an empty path.
        /// </summary>
        public void parse(Model.Library lib, out NetPath path, out uint topics_map)
        {
            VID = VID == null ? 0 : VID;
            AirPolicy = AirPolicy == null ? TELSAVEL.Net.Services.Probe.Driver.eAirPolicy.GreenLevel : AirPolicy;

            topics_map = 0;
            if (TopicsList != null)
            {
                // Topic names can only be resolved against a known device type, so a VID of 0 is
                // rejected here.
                if (VID == null || VID == 0) throw new ArgumentException("Список тем для подписки можно указывать только с указанием типа устройства (VID).");

                Device dev = lib.getDevice((int)VID);

                if (dev == null) throw new ArgumentException("В базе данных нет описания телеметрии для устройства с VID:" + VID);

                // Names may be separated by spaces or commas; empty names between consecutive
                // separators are skipped.
                foreach (var q in TopicsList.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var topic = dev.Topics.getTopic(q);

                    if (topic == null) throw new ArgumentException("В описании устройства не темы с названием '" + q + "'");
                    topics_map |= 1U << topic.ID;
                }
            }
            // The path is parsed and checked whether or not topics were given.
            path = new NetPath(this.Path);
            if (path.Length == 0) throw new ArgumentException("Путь до устройства указан не корректно '" + Path + "'");

        }
    }

    public class DMTelemetryCollectorService : IDisposable
    {
        /// <summary>
        /// Keepers owned by this collector; Dispose and remove dispose them.
        /// </summary>
        List<ProfileKeeper> profiles = new List<ProfileKeeper>();

        public const string cWellknownDMProfileName = "@dmfeed";
        public  const uint cWellKnownDmProfilePassword = 24082016;

        /// <summary>
        /// Builds a ProbeService of its own. host_onw is set after the chained constructor clears
        /// it, so Dispose also disposes that service.
        /// </summary>
        public DMTelemetryCollectorService(Tormeno.Net.iVirtualNet net, Model.Library probe_library, NetPath host_device_path) 
            : this(new ProbeService(net, probe_library, host_device_path)) { host_onw = true; }

        bool host_onw;

        /// <summary>
        /// Subscribes to the host's tick. The default timeouts are in milliseconds, the unit
        /// ProbeDevice.ConnectionTime documents.
        /// </summary>
        public DMTelemetryCollectorService(iProbeService host)
        {
            this.Service = host;
            host_onw = false;

            this.ProfileName = cWellknownDMProfileName;
            this.ProfilePassword = cWellKnownDmProfilePassword;
            host.Net.onTick += tick;

            RecoveryTimeout = 10000;
            SearchTimeout = 30000;
            PingTimeout = 15000;

        }

        public iProbeService Service { get; private set; }

        public string ProfileName { get; set; }
        public uint ProfilePassword { get; set; }

        public int RecoveryTimeout { get; set; }
        public int SearchTimeout { get; set; }
        public int PingTimeout { get; set; }

        public event Action<iProfile, iMessage> onMessage;
        public event Action<iProfile, ProfileRuntimeException> onException;

        public IEnumerable<ProfileKeeper> Profiles { get { return profiles; } }
        public int ProfilesCount { get { return profiles.Count; } }

        #region IDisposable

        /// <summary>
        /// Unsubscribes from ticks before disposing the keepers, so no keeper is ticked afterwards.
        /// The service is disposed only when this collector created it.
        /// </summary>
        public void Dispose()
        {
            Service.Net.onTick -= tick;

            foreach (var q in profiles) q.Dispose();
            profiles.Clear();

            if (host_onw && Service != null) Service.Dispose();
            Service = null;
        }
        #endregion

        /// <summary>
        /// Matches the first keeper whose device address is a mail address with an equal path.
        /// Handlers are detached before disposal, and the device stays registered on the service.
        /// </summary>
        public bool remove(NetPath path)
        {
            var prof = profiles.FirstOrDefault((p) => { return p.Device.Address.IsMail && path.Equals((p.Device.Address as MailAddress).Path); });

            if (prof == null) return false;

            profiles.Remove(prof);
            prof.onException -= Prof_onException;
            prof.onMessage -= Prof_onMessage;
            prof.Dispose();
            return true;
        }

        public bool add(NetPath path, int vid = 0)
        {
            return add(path, vid, 0, TELSAVEL.Net.Services.Probe.Driver.eAirPolicy.GreenLevel);
        }

        public bool add(DMProbeDeviceConf dev)
        {
            NetPath path;
            uint topics;
            dev.parse(this.Service.ProbeLibrary, out path, out topics);

            return add(path, (int)dev.VID, topics, (Driver.eAirPolicy)dev.AirPolicy);
        }

        /// <summary>
        /// Returns false when the device already holds a profile named ProfileName; otherwise it
        /// queues a new keeper, which opens the profile on later ticks.
        /// </summary>
        public bool add(NetPath path, int vid, uint topics_map, Driver.eAirPolicy pol)
        {
            // An empty topic map is replaced by bit 30 alone, so the config never carries a zero
            // map.
            if (topics_map == 0) topics_map |= 1U << 30;
            var dev = Service.getDevice(path);
            if (dev == null)
            {
                // A newly created device searches for up to SearchTimeout and logs each state
                // change at debug level. The cast expects addDevice to return a ProbeDevice.
                dev = Service.addDevice(path, vid);
                dev.ConnectionTime = SearchTimeout; //время 
                ((ProbeDevice)dev).onStateChanged += (ProbeDevice sender) =>
                {
                    sender.Logger.write(sender, eLogType.Debug, "Device state changed: " + sender.State);
                };
            }

            if (dev.getProfile(ProfileName) != null) return false;//уже добавлен

            Driver.ProfileConfig cfg = new Driver.ProfileConfig()
            {
                policy = pol,
                topics = topics_map,
            };
            // The profile replaces old messages, runs at high priority and uses a mail translator.
            cfg.flags.setReplaceOldMessage(true);
            cfg.priority = Driver.ePriority.Hi;

            var trans_cfg = Driver.TranslaterConfig.makeMail();

            var prof = new ProfileKeeper(new GeneralProfileWizard(dev, ProfileName, cfg, trans_cfg, ProfilePassword));
            // Keeper logs nest under the service logger, and the keeper reopens its profile
            // automatically after failures.
            prof.Logger.Parent = this.Service.Logger;

            prof.AutoRecover = true;
            prof.RecoveryTimeout = this.RecoveryTimeout;
            prof.ProfilePingTimeout = PingTimeout;

            prof.onMessage += Prof_onMessage;
            prof.onException += Prof_onException;
            profiles.Add(prof);
            return true;
        }

        /// <summary>
        /// Forwards the elapsed time to every keeper, and so drives their state machines.
        /// </summary>
        void tick(int dt)
        {
            foreach (var q in profiles) q.tick(dt);
        }

        /// <summary>
        /// Both relays do nothing when this collector has no subscribers.
        /// </summary>
        void Prof_onException(iProfile prof, ProfileRuntimeException e)
        {
            if (onException != null) onException(prof, e);
        }

        private void Prof_onMessage(iProfile prof, iMessage msg)
        {
            if (onMessage != null) onMessage(prof, msg);
        }
    }
}

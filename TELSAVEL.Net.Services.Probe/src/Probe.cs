using System;
using System.Collections.Generic;
using Tormeno.Net;
using Tormeno.Net.Desc;
using Tormeno.Net.Log;
using Tormeno.Net.URB;
using TELSAVEL.Net.Services.Probe.Data;
using TELSAVEL.Net.Services.Probe.Driver;
using TELSAVEL.Net.Services.Probe.Lib;
using TELSAVEL.Net.Services.Probe.Model;

namespace TELSAVEL.Net.Services.Probe {
    /// <summary>
    /// Only the first three values are explicit; NetError and ProfileResultCode take 3 and 4 from
    /// their position, so a member inserted above them renumbers them.
    /// </summary>
    public enum eProfileConnectionLostReason {
        LocalUser = 0,
        RemoteGoodbyeSignal = 1,
        PingTimeout = 2,
        NetError,
        ProfileResultCode
    }
    public interface iMessage : iExceptionLogger<Exception>
    {
        IncomingMessage SourceMessage { get; } 
        string Title { get; }
        string DisplayText { get; }
        Timestamp Time { get; }
        iDataSource DataSource { get; }
        
        TELSAVEL.Net.Services.Probe.Model.Probe Probe { get; }
        IReadOnlyList<Topic> Topics { get; }
        IReadOnlyList<KeyValuePair<Tag, int>> ProbeTags { get; }
        IReadOnlyList<KeyValuePair<Tag, int>> MessageTags { get; }
        Tormeno.Net.Desc.Tuple Data { get; }
        Message PayloadMessage { get; }
    }

    public interface iDescriptionEntity
    {
        int ID { get; }

        string Name { get; }
        string Title { get; }
        string Text { get; }
    }
    /// <summary>
    /// DSID is a long like RecordDescriptor.DSID, while ID and UID are ints.
    /// </summary>
    public interface iDataSource : iDescriptionEntity {
        int UID { get; }
        long DSID { get; }
        bool IsProbeEqual { get; }
    }

    public interface iProfile : iSyncObject, IDisposable, iLogger {
        string Name { get; }
        int Handle { get; }
        uint Password { get; }
        LinkKeeper Keeper { get; }
        bool Own { get; }

        iProbeDevice Device { get; }
        bool Online { get; }
        bool Suspended { get; }

        /// <summary>
        /// Handlers get the raising profile as first argument, so a single handler attached to
        /// several profiles can still tell them apart.
        /// </summary>
        event Action<iProfile, iMessage> onMessage;
        event Action<iProfile, ProfileRuntimeException > onException;
    }

    public interface iProfileWizard
    {
        // returns true if wizard performs all it's duty
        bool Complete { get; }
        
        ProfileWizardResult Result { get; }

        void tick(int dt);
    }

    public interface iProfileContainer
    {
        void addProfile(iProfile prof);
        bool removeProfile(iProfile prof);

        IEnumerable<iProfile> Profiles { get; }

        iProfile getProfile(string name);
    }
    public interface iProbeDevice : iProfileContainer, iLogger {
        iNetAddress Address { get; }

        /// <summary>
        /// Value of VID field of probe frames.
        /// </summary>
        int VID { get; }

        /// <summary>
        /// True if there is any link
        /// </summary>
        bool Online { get; }

        Model.Device ProbeDescription { get; }

        /// <summary>
        /// Actual device description
        /// </summary>
        iDevice DeviceDescription { get; }

        /// <summary>
        /// Time delay in milliseconds beetwen intances poll requests.
        /// </summary>
        int ConnectionTime { get; set; }

        /// <summary>
        /// Time delay in milliseconds beetwen connection request (read: reset profile) if connection failed.
        /// </summary>
        int RefreshTime { get; set; }

        ProbeClient InterfaceDriver { get; }

        void refresh();
    }

    
    public interface iProbeService : IDisposable, iLogger {
        /// <summary>
        /// The library used for resolve probe descriptions of any device this service has
        /// </summary>
        Library ProbeLibrary { get; }
        /// <summary>
        /// Virtual net it use for send/receive messages
        /// </summary>
        iVirtualNet Net { get; }

        /// <summary>
        /// Devices are looked up and removed by NetPath alone; vid takes no part in getDevice or
        /// removeDevice.
        /// </summary>
        iProbeDevice addDevice(NetPath path, int vid);

        bool removeDevice(NetPath path);

        IEnumerable<iProbeDevice> Devices { get; }
        IEnumerable<iProbeDevice> OnlineDevices { get; }

        int DeviceCount { get; }

        iProbeDevice getDevice(NetPath path);

        /// <summary>
        /// Returns reference ro inner raw interface to net through itthis service communicate.
        /// </summary>
        iURBPoint NetEndpoint { get; }
    }
}

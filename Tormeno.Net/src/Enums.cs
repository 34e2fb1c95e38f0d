/*
 * Declares the shared enumerations of the networking layer. These cover well-known ids for config
 * folders, devices, echo channels, interfaces and net services, frame ids, log and packet-render
 * flags, and result and event codes.
 */
using System;

namespace Tormeno.Net
{
    /// <summary>
    /// Values span 0–15, with 2 to 14 reserved.
    /// </summary>
    public enum WellKnownCFGFolder
    {
        Complex = 0,
        DataSystem = 1,
        Reserved_2 = 2,
        Reserved_3 = 3,
        Reserved_4 = 4,
        Reserved_5 = 5,
        Reserved_6 = 6,
        Reserved_7 = 7,
        Reserved_8 = 8,
        Reserved_9 = 9,
        Reserved_10 = 10,
        Reserved_11 = 11,
        Reserved_12 = 12,
        Reserved_13 = 13,
        Reserved_14 = 14,
        System = 15,
    }

    public enum WellKnownDevice
    {
        AbstractDevice = 0,
        Hub = 2,
        /// <summary>
        /// Test device, left out of the probe device lists: the abstract device, which the
        /// compiler gives every interface (PROBE too), so it is no probe device of its own.
        /// </summary>
        dev_test = AbstractDevice,
        Console = 13,
        Server = 14,
        DMS = 264,
        GlobalRegistry = 65535,
    }

    /// <summary>
    /// Values span 0–15, with System at 0 and Chat at 15.
    /// </summary>
    public enum WellKnownEcho
    {
        System = 0,
        TraceService = 1,
        User2 = 2,
        User3 = 3,
        User4 = 4,
        User5 = 5,
        User6 = 6,
        User7 = 7,
        User8 = 8,
        User9 = 9,
        User10 = 10,
        Reserv11 = 11,
        Reserv12 = 12,
        Reserv13 = 13,
        Reserv14 = 14,
        Chat = 15,
    }

    public enum WellKnownInterface
    {
        Urb = 0,
        Node = 2,
        Event = 3,
        Cpx = 4,
        Infra = 5,
        Cfg = 6,
        Sms = 7,
        RCU_C = 12,
        Push = 13,
        Diag = 14,
        Pub = 15,
        Trace = 16,
        Caps = 19,
        Probe = 20,
        Flow = 24,
        Nav = 25,
        Boot = 34,
        /// <summary>
        /// Function slots F1..F10 (ids just below Private; no fixed interface stands there).
        /// </summary>
        F1 = 245, F2 = 246, F3 = 247, F4 = 248, F5 = 249, F6 = 250, F7 = 251, F8 = 252, F9 = 253, F10 = 254,
        /// <summary>
        /// Names the probe parts use: the probe interface, and the device's own (private)
        /// interface where a probe device overrides the probe types.
        /// </summary>
        probe = Probe, interface_probe = Probe, device = Private, interface_device = Private,
        /// <summary>
        /// probe, interface_probe, device and interface_device reuse the values of Probe (20) and
        /// Private (255). Because several names share a value, turning the value back into a name
        /// may give any of them, so compare values rather than names.
        /// </summary>
        Private = 255,
    }

    public enum WellKnownNetService
    {
        Unknown = 0,
        NetTime = 1,
        Metrics = 2,
    }

    public enum eFrameID
    {
        Begin = 16,
        CHN = 17,
        TRN = 21,
        URB = 26,
        PKT = 90,
        End = 240,
    }

    /// <summary>
    /// Each value is its own bit, so levels combine: Warn | Error is 12.
    /// </summary>
    [Flags]
    public enum eLogType
    {
        Trace = 1,
        Info = 2,
        Warn = 4,
        Error = 8,
        Debug = 16,
    }

    /// <summary>
    /// With no access modifier, this enum is internal to its assembly.
    /// </summary>
    enum eNeighbourTask
    {
        Online = 0,
        UpdateEcho = 1,
        UpdateNetTime = 2,
        UpdateAbsPath = 3,
    }

    /// <summary>
    /// Only Ok is zero, so an unset value of this type reads as Ok; Unknown is -1.
    /// </summary>
    public enum eNetManagerResult
    {
        Unknown = -1,
        Ok = 0,
        NetNameAlreadyExist = 1,
        UnknownNetName = 2,
    }

    /// <summary>
    /// Ok is 0, so default(eNetResult) is Ok.
    /// </summary>
    public enum eNetResult
    {
        Ok = 0,
        Timeout = 1,
        Abort = 2,
        BadDataFormat = 3,
        Unknown = 4,
        UnresolvedURL = 5,
        MessageNotSentTimeout = 6,
    }

    /// <summary>
    /// Single bits from 1 to 128, plus three preset combinations of them.
    /// </summary>
    [Flags]
    public enum ePacketRenderOptions
    {
        ChannelFieldShort = 1,
        ChannelFieldFull = 2,
        TransportFieldShort = 4,
        TransportFieldFull = 8,
        OuroborosFieldShort = 16,
        OuroborosFieldFull = 32,
        PacketAttributes = 64,
        StrongFormat = 128,
        /// <summary>
        /// 1 | 4 | 16 = 21.
        /// </summary>
        ShortView = ChannelFieldShort | TransportFieldShort | OuroborosFieldShort,
        /// <summary>
        /// 2 | 8 | 32 = 42.
        /// </summary>
        FullView = ChannelFieldFull | TransportFieldFull | OuroborosFieldFull,
        /// <summary>
        /// 1 | 32 = 33. It has no transport bit, so HumanView.HasFlag(ShortView) is false.
        /// </summary>
        HumanView = ChannelFieldShort | OuroborosFieldFull,
    }

    public enum ePacketTags
    {
        SourceDirection = 0,
        ChannelTimer = 1,
        ChannelRepSendCounter = 2,
        ChannelNacked = 3,
        ChannelTicket = 4,
        SkipConfirmation = 5,
        NetResultErrorCode = 6,
    }

    public enum eSendResult
    {
        Ok = 0,
        SendError = 1,
        ChannelTripleTimeout = 2,
        ChannelRotten = 3,
        Nacked = 4,
        PacketError = 5,
        TrafficJam = 6,
        Unbinded = 7,
    }

    /// <summary>
    /// Passed as eventID to RemoteDeviceEvent and TopologyEvent, next to an int argument.
    /// </summary>
    public enum eTopologyEvent
    {
        DeviceAdded = 0,
        DeviceDroped = 1,
        DeviceCardUpdated = 2,
        AbsPathUpdated = 3,
        SynopsisUpdated = 4,
        InfraUpdated = 5,
        DeviceUpdated = 6,
        RefreshStart = 7,
        RefreshComplete = 8,
    }

    public enum eTransportResultCode
    {
        Delivery = 0,
        Error = 1,
        NotAcked = 2,
        Timeout = 3,
        UnknownDirection = 4,
        OverflowDirection = 5,
        OfflineDirection = 6,
        BroadcastError = 7,
        PacketError = 8,
        Rejected = 9,
        ReplyFreeDelivery = 10,
    }
}

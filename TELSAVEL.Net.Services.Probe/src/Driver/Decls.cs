/*
 * Declares the enumerations shared by the probe driver: profile priority, close reasons, air
 * policy levels, reset actions, attention levels, profile action codes, channel notices,
 * destinations and frame field positions. The Model namespace adds the probe data-collection
 * modes. Where members carry explicit numbers, those numbers are what an int cast yields, so
 * changing one changes the value.
 */
using System;

namespace TELSAVEL.Net.Services.Probe.Driver
{
    public enum ePriority
    {
        Low,
        Normal,
        Hi,
        Realtime
    }

    /// <summary>
    /// Negative values are error causes, 0 is unknown and positive values are ordinary closes, so
    /// the sign alone separates errors from normal ends.
    /// </summary>
    enum eProfileCloseReason
    {
        InternalError = -1,
        ConfError = -2,
        WatchDogTimer = -3,
        SendErrorLimit = -4,
        PingTimeout = -5,

        Unknown = 0,
        ByUser = 1,
        MsgLimit = 2,
        TimeLimit = 3,
        Kill = 4
    }

    /// <summary>
    /// In binary the levels are 1111, 1110, 1100, 1000 and 0000, each lower level clearing one more
    /// low bit.
    /// </summary>
    public enum eAirPolicy {
        BlackLevel = 0,
        RedLevel = 8,
        OrangeLevel = 12,
        YellowLevel = 14,
        GreenLevel = 15
    }

    public enum ResetAction
    {
        Nop,
        FactoryReset,
        CloseProfile,
        EraseProfile,
        ResetProfile,
        CloseAllOpenedProfile,
        EraseAllPersistentProfile
    }

    public enum eAttention {
        Debug = 0,
        Info = 1,
        Warn = 2,
        Alarm = 3
    }

    // класс определяет режим работы пробника с
    // внешним абонентом
    public enum eProfileAction {
        /// <summary>
        /// The codes fall into ranges: 0x00–0x03 control the probe's life, 0x0A–0x0C storage,
        /// 0x0F–0x10 the startup flag and 0x14–0x15 ping.
        /// </summary>
        paResume = 0x00,        // резьюм проб
        paSuspend = 0x01,       // останов проб
        paDispose = 0x02,       // уничтожить handle (без сброса пробы)
        paKill = 0x03,          // заключительная акция.

        paSave = 0x0A,
        paLoad = 0x0b,
        paErase = 0x0c,

        paSetAsStartupProfile = 0x0f,
        paSetAsNonstartupProfile = 0x10,
        
        paPing = 0x14,
        paPong = 0x15,

        /// <summary>
        /// These run in ePriority order, so each code is 0x1E plus the ePriority value; Realtime,
        /// which is 3, gives 0x21.
        /// </summary>
        paChangeProfilePriorityToLow = 0x1E,
        paChangeProfilePriorityToNormal = 0x1F,
        paChangeProfilePriorityToHi = 0x20,
        paChangeProfilePriorityToRealtime = 0x21,
        /// <summary>
        /// These codes run from green to red, the reverse of eAirPolicy's numeric order, and there
        /// is no code for BlackLevel.
        /// </summary>
        paChangeAirPolicyToGreenLevel = 0x23,
        paChangeAirPolicyToYellowLevel = 0x24,
        paChangeAirPolicyToOrangeLevel = 0x25,
        paChangeAirPolicyToRedLevel = 0x26,
        paChangeTopicsFilter = 0x28,
        paClearTranslationQueue = 0x32,
        paClearStatistic = 0x33
    }

    // Состояния канала
    public enum eProfileNotice
    {
        Hellow = 0,
        Suspend = 1,
        Resume = 2,
        Goodbye = 3,
        Exception = 4,

        /// <summary>
        /// The ping notices sit at 10 and 11, apart from the state notices at 0 through 4.
        /// </summary>
        Ping = 10,
        Pong = 11
    }

    public enum eDestination {
        Unknown = 0,
        Complex = 1,
        ProbeMail = 2,
        ProbeEcho = 3
    }

    enum eFrameFields {
        /// <summary>
        /// The members are numbered consecutively from 0 for Device to 6 for Data.
        /// </summary>
        Device = 0,
        Pid = 1,
        Ptag = 2,
        Mtag = 3,
        Time = 4,
        Topic = 5,
        Data = 6
    }
}

namespace TELSAVEL.Net.Services.Probe.Model
{
    // режим сбора данных
    public enum eProbeType {
        /// <summary>
        /// The members take the implicit values 0 through 4 in declaration order.
        /// </summary>
        Sampler,
        Sensor,
        Event,
        State,
        Proxy
    }
}

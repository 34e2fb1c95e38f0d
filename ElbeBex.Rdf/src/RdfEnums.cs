/*
 * Shared enumerations for alarm, connection, export, interface version, self-control, state,
 * switch, target action and work mode; several declare aliases that reuse an earlier member's
 * value.
 */
namespace ElbeBex.Rdf
{
    /// <summary>
    /// ok and Yellow equal Normal and Warning, and None is 3, so a numeric comparison ranks None
    /// above Error.
    /// </summary>
    public enum RdfAlarmStateEnum
    {
        Normal,
        Warning,
        Error,
        None,
        ok = Normal,
        Yellow = Warning,
    }

    public enum RdfConnectionState
    {
        Disconnected,
        Downgrade,
        Connected,
    }

    public enum RdfExportActionType
    {
        Add,
        Update,
        Remove,
    }

    public enum RdfExportType
    {
        TcpIp,
        Arp95,
    }

    public enum RdfIntrfaceVersion
    {
        /// <summary>
        /// Each value is the version times ten, e.g. Version_3_0 is 30, so versions compare
        /// numerically.
        /// </summary>
        Version_1_0 = 10,
        Version_2_0 = 20,
        Version_3_0 = 30,
        Version_4_0 = 40,
    }

    /// <summary>
    /// With aliases, ToString on a shared value can print any of its names, so compare values
    /// rather than names.
    /// </summary>
    public enum RdfSelfControlState
    {
        Unknown,
        Enabled,
        Disabled,
        Enable = Enabled,
        Disable = Disabled,
        Running = Enabled,
        NotRunning = Disabled,
        On = Enabled,
        Off = Disabled,
    }

    public enum RdfStateEnum
    {
        Unknown,
        Normal,
        Warning,
        Error,
        Ok = Normal,
    }

    public enum RdfSwitchState
    {
        Unknown,
        Enabled,
        Disabled,
        On = Enabled,
        Off = Disabled,
        PassiveEnabled = Enabled,
        PassiveDisabled = Disabled,
    }

    public enum RdfTargetActionEnum
    {
        Begin,
        Update,
        End,
    }

    public enum RdfWorkModeEnum
    {
        Unknown,
        LocalControl,
        RemoteControl,
        // The names the drivers of each version give the device's MU (0) and DU (1) modes.
        Local = LocalControl,
        Remote = RemoteControl,
        Active = LocalControl,
        Passive = RemoteControl,
        Radio = LocalControl,
        RadioElectronics = RemoteControl,
    }
}

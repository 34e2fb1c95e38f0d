/*
 * Defines the client contract, completion callback and enums shared by the RCU client and driver.
 * Commands and modes travel as their integer values, and outcomes come back to callers through
 * RCUCompliter with an eCompleteResultCode.
 */
using System;
using System.Runtime.CompilerServices;
using Tormeno.Net.Desc;

using Tormeno.Net.FrontEnd;

using Tormeno.Net.Gears;

namespace Tormeno.Net.Driver.RCU
{
    public interface iRCUClient : iSyncObject, IDisposable
    {
        iLinkState State { get; }

        bool Active { get; set; }

        int AutoUpdateTimeout { get; set; }
        int ConnectionDropThreshold { get; set; }
        int LinhDegradationThresold { get; set; }

        DeviceCard DeviceCard { get; }

        ComplexStatus Status { get; }

        void control(eCommand cmd, RCUCompliter compliter = null);

        void mode(ComplexStatus.eMode mode, RCUCompliter compliter = null);

        #region Events
        event Action<iRCUClient, eRCUClientEvent> onEvent;

        #endregion Events
    }

    public delegate void RCUCompliter(iRCUClient host, eCompleteResultCode code);
    /// <summary>
    /// Members are sent as integers and cast back by RCUDriver, so reordering them changes what the
    /// other side receives.
    /// </summary>
    public enum eCommand
    {
        Off,
        On1,
        On2,
        EmergencyContact,
        Reset,
        ResetRelays,
        RunSelfTest,
        PowerOn,
        PowerOff,
    }

    public enum eCompleteResultCode
    {
        Ok,
        NetError,
        AccessError,
        UnknownError,
        FalseReply,
        AccessDenied
    }

    /// <summary>
    /// Online, Offline and Warning follow link state changes; Handshake follows a loaded
    /// DeviceCard, and Updated follows a changed Status.
    /// </summary>
    public enum eRCUClientEvent
    {
        Updated,
        Handshake,
        Online,
        Offline,
        Warning,
    };

    public static class RCUStuff
    {
        /// <summary>
        /// Maps a flag onto the two modes: true selects remote (supervisor) control, false selects local (hand) control.
        /// </summary>
        public static void mode(this iRCUClient self, bool supervisor_mode, RCUCompliter compliter = null)
        {
            self.mode(supervisor_mode ? ComplexStatus.eMode.RemoteControl : ComplexStatus.eMode.LocalControl, compliter);
        }
    }
}

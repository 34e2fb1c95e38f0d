/*
 * Drives the client end of remote complex control over a virtual net. init binds request objects
 * for the remote control and changeMode methods and the Status and ComplexID properties; the
 * path-based overload also binds getDevCard on a second interface at the same address. Once init
 * has succeeded and Active is set, tick keeps writing ComplexID while the link is offline and
 * periodically reads Status while it is up. Every reply and failure handler reports to
 * link_status, whose state changes become onEvent notifications alongside Handshake and Updated.
 */
using Tormeno.Net.Desc;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Gears;
using Tormeno.Net.Libs;
using Tormeno.Net.Log;

using System;

namespace Tormeno.Net.Driver.RCU
{
    class RCUClient : iRCUClient, IDisposable, iLogger
    {
        private const int HandshakeTimeout = 5000;
        #region implementation
        /// <summary>
        /// Starts inactive and uninitialised; the Active setter ignores changes until an init
        /// overload succeeds.
        /// </summary>
        public RCUClient()
        {
            Logger = new LogNode(null, "RCU Client");
            link_status = new LinkStatus();
            link_status.onStateChanged += link_status_onStateChanged;
            Status = new ComplexStatus();

            active = false;
            init_ok = false;
            autoupdate_time = HandshakeTimeout;
            random_timeout = 0;
            reset();

        }

        /// <summary>
        /// Degradation is reported as Warning; any other state raises no event.
        /// </summary>
        private void link_status_onStateChanged(iLinkTracker ls)
        {
            if (State.State == eLinkState.Offline) {
                changeState(eRCUClientEvent.Offline);
            } else if (State.State == eLinkState.Online) {
                changeState(eRCUClientEvent.Online);
            } else if (State.State == eLinkState.Degradation) {
                changeState(eRCUClientEvent.Warning);
            }
        }

        /// <summary>
        /// Uses the device's RCUC client interface. getDevCard stays null on this path, so
        /// DeviceCard is never requested. Returns false, leaving init_ok unset, if the interface or
        /// any of the four requests is missing.
        /// </summary>
        public bool init(iRemoteDevice target, iVirtualDevice host, iUser user, string complex_id = "noname") {
            complexID = complex_id;
            // incapsulate remote interface
            iRemoteClientInterface iface = target.getClientInterface("RCUC", host, user);
            if (iface == null) {
                Logger.write(this, eLogType.Error, "Устройство " + target + " не поддерживает интерфейс RCUC");
                return false;
            }

            mtdControl = iface.call("control", controlReply, methodFail);
            mtdMode = iface.call("changeMode", changeModeReply, methodFail);
            propStatus = iface.get("Status", getSatusReply, propertyFail);
            propID = iface.set("ComplexID", setIDReply, setIDFail);

            if (mtdControl == null || mtdMode == null || propStatus == null || propID == null) {
                Logger.write(this, eLogType.Error, "Ошибка инициализации интерфейса");
                return false;
            }

            init_ok = true;
            return true;
        }

        /// <summary>
        /// Resolves the path to an address and opens two interfaces there: Urb for getDevCard and
        /// RCU_C for the control requests. If either interface cannot be created, it returns false
        /// before init_ok is set.
        /// </summary>
        public bool init(string path, iVirtualNet net, iUser user, string complex_id = "noname") {
            complexID = complex_id;
            // incapsulate remote interface
            MailAddress addr = AddressFactory.create(path);
            var iface = VirtualNetStuff.makeCustomRemoteInterface(
                        net,
                        addr,
                        WellKnownStuff.getInterfaceID(WellKnownInterface.Urb),
                        user
                    );
            if (iface == null) {
                Logger.write(this, eLogType.Error, "Ошибка при создании удаленного интерфейса с адресом " + addr.ToString());
                return false;
            }
            getDevCard = iface.call("getDevCard", getDevCardReply, methodFail);
            var iface2 = VirtualNetStuff.makeCustomRemoteInterface(
                        net,
                        addr,
                        WellKnownStuff.getInterfaceID(WellKnownInterface.RCU_C),
                        user
                    );
            if (iface2 == null) {
                Logger.write(this, eLogType.Error, "Ошибка при создании удаленного интерфейса RCU_C с адресом " + addr.ToString());
                return false;
            }

            mtdControl = iface2.call("control", controlReply, methodFail);
            mtdMode = iface2.call("changeMode", changeModeReply, methodFail);
            propStatus = iface2.get("Status", getSatusReply, propertyFail);
            propID = iface2.set("ComplexID", setIDReply, setIDFail);

            if (mtdControl == null || mtdMode == null || propStatus == null || propID == null) {
                Logger.write(this, eLogType.Error, "Ошибка инициализации интерфейса");
                return false;
            }

            init_ok = true;
            return true;
        }

        /// <summary>
        /// Clearing init_ok makes later changes to Active no-ops.
        /// </summary>
        public void Dispose() {
            if (mtdControl != null) {
                mtdControl.Dispose();
            }
            if (mtdMode != null) {
                mtdMode.Dispose();
            }
            if (propStatus != null) {
                propStatus.Dispose();
            }
            if (propID != null) {
                propID.Dispose();
            }
            if (getDevCard != null) {
                getDevCard.Dispose();
            }
            init_ok = false;
        }
        #endregion implementation

        #region Events
        public event Action<iRCUClient, eRCUClientEvent> onEvent;

        #endregion Events

        #region iRCUClient
        public iLinkState State { get { return link_status; } }

        public bool Active {
            get { return active; }
            // Any real change, on or off, first resets link status, timer, handshake counter and
            // DeviceCard.
            set {
                if (active == value) { return; }
                if (!init_ok) { return; }
                reset();
                active = value;
            }
        }

        public int AutoUpdateTimeout {
            get { return autoupdate_time; }
            // Clamped to at least 1000, so setting 500 stores 1000.
            set {
                autoupdate_time = value;
                if (autoupdate_time < 1000) {
                    autoupdate_time = 1000;
                }
            }
        }

        public int ConnectionDropThreshold { get => link_status.OfflineThresold; set => link_status.OfflineThresold = value; }
        public int LinhDegradationThresold { get => link_status.DegradationThresold; set => link_status.DegradationThresold = value; }
        public DeviceCard DeviceCard { get; private set; }

        public ComplexStatus Status { get; private set; }

        public void control(eCommand cmd, RCUCompliter compliter = null) {
            // When offline or before init, nothing is sent and the completer is called at once
            // with NetError. Otherwise the command is written into the first argument as its
            // integer value. The completer is passed to send and comes back as the reply handlers'
            // tag. update then also refreshes Status and restarts the timer.
            if (State.State == eLinkState.Offline || mtdControl == null) {
                if(compliter != null) {
                    compliter(this, eCompleteResultCode.NetError);
                }
                return;
            }
            mtdControl.Args[0].asEnum().EnumValue = (int)cmd;
            mtdControl.send(compliter);
            update();
        }

        /// <summary>
        /// Follows the same flow as control, with the mode's integer value as the argument.
        /// </summary>
        public void mode(ComplexStatus.eMode mode, RCUCompliter compliter = null) {
            if (State.State == eLinkState.Offline || mtdMode == null) {
                if (compliter != null) {
                    compliter(this, eCompleteResultCode.NetError);
                }
                return;
            }
            mtdMode.Args[0].asEnum().EnumValue = (int)mode;
            mtdMode.send(compliter);
            update();
        }
        #endregion iRCUClient
        #region iSyncObject
        /// <summary>
        /// A dt of zero or an inactive client does nothing. While Offline, each time the timer
        /// passes HandshakeTimeout the DeviceCard is dropped and ComplexID is written; on success,
        /// setIDReply calls link_status.ok and update. Online and Degradation refresh once the
        /// timer exceeds AutoUpdateTimeout plus the jitter, and in other states the timer just
        /// grows.
        /// </summary>
        public void tick(int dt) {
            if(dt == 0) { return; }
            if (active == false) { return; }
            timer += dt;
            switch (State.State) {
                case eLinkState.Offline:
                    if (timer > HandshakeTimeout) {
                        timer = 0;
                        DeviceCard = null;
                        propID.Value.Value = complexID;
                        propID.send();
                    }
                    break;
                case eLinkState.Online:
                case eLinkState.Degradation:
                    if (timer > AutoUpdateTimeout + random_timeout) {
                        timer = 0;
                        update();
                    }
                    break;
            }
        }
        #endregion iSyncObject

        #region iLogger
        public iLogNode Logger { get; private set; }
        #endregion iLogger
        #region internal
        private LinkStatus link_status;
        private bool active;
        private int timer;
        private int random_timeout;
        private string complexID;
        private int handshake_fail_counter;
        private int autoupdate_time;
        #region remote interface
        private iMethodRequest getDevCard;
        private iMethodRequest mtdControl;
        private iMethodRequest mtdMode;
        private iPropertyRequest propStatus;
        private iPropertyRequest propID;
        private bool init_ok;
        #endregion remote interface

        private void changeState(eRCUClientEvent eve) {
            if (onEvent != null) {
                onEvent(this, eve);
            }
        }

        private void reset() {
            link_status.reset();
            timer = 0;
            handshake_fail_counter = 0;
            DeviceCard = null;
        }

        /// <summary>
        /// Reads Status, and requests the DeviceCard only while none is held and a getDevCard
        /// request exists. It then picks a new jitter: Millisecond runs from 0 to 999, so the
        /// jitter lies in -150..149. At 730 ms it is 730 % 300 - 150 = -20, so the next refresh
        /// comes 20 units early.
        /// </summary>
        private void update() {
            timer = 0;
            propStatus.send();
            if(DeviceCard == null && getDevCard != null) {
                getDevCard.send();
            }
            random_timeout = DateTime.Now.Millisecond % 300 - 150;
        }

        #region Client request handlers
        /// <summary>
        /// Round-trips the returned instance through a SerialStream created with 256 to fill a
        /// DeviceCard. The card is assigned before parsing, so DeviceCard is non-null even when
        /// deserialisation fails and update stops requesting it. Handshake fires only on success.
        /// </summary>
        private void getDevCardReply(iMethodRequest host, Instance ret_value, object tag) {
            link_status.ok();
            DeviceCard = new DeviceCard();
            try {
                SerialStream ss = new SerialStream(256);
                ret_value.save(ss);
                DeviceCard.load(ss);

                changeState(eRCUClientEvent.Handshake);

            } catch(Exception ex) {
                Logger.write(this, eLogType.Error, "Ошибка десериализации DeviceCard. " + ex.Message);
            }
            if (tag != null) {
                (tag as RCUCompliter)(this, eCompleteResultCode.Ok);
            }
        }

        /// <summary>
        /// A non-zero return, which RCUDriver sends when its command callback returns true,
        /// completes with Ok; zero completes with NetError.
        /// </summary>
        private void controlReply(iMethodRequest host, Instance ret_value, object tag) {
            link_status.ok();
            if (tag != null) {
                (tag as RCUCompliter)(this, (long)ret_value.Value != 0 ? eCompleteResultCode.Ok : eCompleteResultCode.NetError);
            }
        }

        private void changeModeReply(iMethodRequest host, Instance ret_value, object tag) {
            link_status.ok();
            if (tag != null) {
                (tag as RCUCompliter)(this, eCompleteResultCode.Ok);
            }
        }

        /// <summary>
        /// Only eURBResultCode.AccessDenied maps to AccessError; every other failure completes with
        /// UnknownError, and each failure is also reported to link_status.
        /// </summary>
        private void methodFail(iMethodRequest host, eErrorSide side, ResultCode rc, object tag) {
            Logger.write(this, eLogType.Warn, "Ошибка вызова " + host.Method.Description.Name + ": " + rc);
            if (tag != null) {
                (tag as RCUCompliter)(this, rc.isOuroborosCode() && rc.getAsOuroborosCode() == eURBResultCode.AccessDenied ? eCompleteResultCode.AccessError : eCompleteResultCode.UnknownError);
            }
            link_status.fail(rc);
        }

        /// <summary>
        /// link_status.ok runs even if parsing throws, because the exchange itself succeeded;
        /// Updated fires only when Status.update reports a change.
        /// </summary>
        private void getSatusReply(iPropertyRequest host, Instance ret_value, object tag) {
            try {
                if (Status.update(ret_value)) {
                    changeState(eRCUClientEvent.Updated);
                }
            } catch(Exception ex) {
                Logger.write(this, eLogType.Error, "Ошибка разбора статуса " + ex);
            }
            link_status.ok();
        }

        private void propertyFail(iPropertyRequest host, eErrorSide side, ResultCode rc, object tag) {
            Logger.write(this, eLogType.Warn, "Ошибка чтения " + host.Property.Description.Name + ": " + rc);
            link_status.fail(rc);
        }

        private void setIDReply(iPropertyRequest host, Instance ret_value, object tag) {
            link_status.ok();
            Logger.write(this, eLogType.Trace, "Установлена связь с " + host.Address);
            update();
        }

        /// <summary>
        /// Handshake failures are not reported to link_status. Logging is limited to every 128th
        /// failure, because (counter &amp; 0x7F) is zero only at 128, 256 and so on. At those
        /// points an UnknownInterfaceID reply is logged as the device lacking this control.
        /// </summary>
        private void setIDFail(iPropertyRequest host, eErrorSide side, ResultCode rc, object tag) {
            handshake_fail_counter++;
            if((handshake_fail_counter & 0x7F) != 0) {
                return;
            }
            if (rc.isOuroborosCode() && rc.getAsOuroborosCode() == eURBResultCode.UnknownInterfaceID) {
                Logger.write(this, eLogType.Trace, "Устройство не поддерживает управление с БДУ");
                return;
            }
            Logger.write(this, eLogType.Trace, "Ошибка установки связи с " + host.Address + ": " + rc);
        }
        #endregion Client request handlers

        #endregion internal
    }
}

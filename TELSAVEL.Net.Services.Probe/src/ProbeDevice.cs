/*
 * Tracks whether the gate at a fixed mail path answers on the Probe interface and, once it does,
 * binds a ProbeClient driver to the reported device type. A ResourceChecker periodically starts a
 * getCaps call, and its completion feeds status_updated. On success that method checks the
 * reported VID through connect and sets State to Online; after repeated failures while online, it
 * drops State to MissingDevice or UnsuportedDevice. tick drives both the checker and all
 * registered profiles, so nothing progresses unless an owner calls it. Profiles are held by unique
 * name.
 */
using Tormeno.Net;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Gears;
using Tormeno.Net.Log;
using TELSAVEL.Net.Services.Probe.Driver;
using System;
using System.Collections.Generic;

namespace TELSAVEL.Net.Services.Probe
{
    /// <summary>
    /// Устройство TELSAVEL gate через который можно получить доступ к Probe
    /// устройствам.
    /// </summary>
    public class ProbeDevice : iProbeDevice, iProfileContainer, iLogger, IDisposable, iSyncObject
    {
        /// <summary>
        /// Состояния существования устройства.
        /// </summary>
        public enum eState
        {
            /// <summary>
            /// В сети отсутствует нужное нам устройство. Так же, возможно, что физически
            /// к сети не подключен узел-шлюз - в этом случаем для TX не поступает подтверждения доставки и код rc:RemoveOnSrc
            /// </summary>
            Offline,
            /// <summary>
            /// Присутствует какое-то другое устройство.
            /// </summary>
            MissingDevice,
            /// <summary>
            /// Присутствует устройство другого типа, в данным момент не поддерживаемо.
            /// </summary>
            WrongDeviceType,
            /// <summary>
            /// Устройство с таким типом поддерживается, но библиотека описаний его не нашла.
            /// </summary>
            UnsuportedDevice,
            /// <summary>
            /// К устройству организован доступ.
            /// </summary>
            Online
        }

        /// <summary>
        /// One getCaps action is reused; a new ping starts only once the previous one has
        /// completed, so at most one is in flight.
        /// </summary>
        Tormeno.Net.Gears.CallAction get_caps_action;

        TELSAVEL.Net.Services.Probe.Lib.ResourceChecker checker;
        int fail_count;

        /// <summary>
        /// Set when the device is constructed with a nonzero VID; a different reported VID then
        /// yields WrongDeviceType instead of switching types.
        /// </summary>
        bool fixed_vid;
        eState state;

        public ProbeDevice(ProbeService svc, NetPath path, int vid = 0, iLogNode parent_log = null)
        {
            this.Service = svc;

            this.Address = new MailAddress(path);
            this.VID = vid;
            fixed_vid = vid != 0;

            this.state = eState.Offline;
            // ProbeDescription is not yet set at this point, so the log name is a space followed
            // by the address.
            Logger = new LogNode(svc.Logger, (this.ProbeDescription == null ? string.Empty : this.ProbeDescription.Name) + " " + Address.ToString());

            this.InterfaceDriver = new ProbeClient(Logger);

            // This ping interface is built without a device type, so getCaps can run before the
            // VID is known.
            iRemoteClientInterface iface = RemoteInterfaceFactory.create(0, WellKnownStuff.getInterfaceID(WellKnownInterface.Probe));
            iface.Interface.Point = svc.NetEndpoint;
            iface.Sender = SystemUser.Instance;
            iface.Address = this.Address;

            get_caps_action = iRemoteClientInterfaceStuff.callAction(iface, "getCaps");
            // Logs the reply and passes its result code and return value to status_updated, which
            // updates the state.
            get_caps_action.onComplete = (iNetAction act, ResultCode rc, NetPath backpath, object tag) =>
            {
                Logger.write(null, eLogType.Debug, "Pong");
                this.status_updated(rc, (act as Tormeno.Net.Gears.CallAction).RetValue);
            };

            // Ping callback for the checker; it skips the ping while a previous call is still
            // pending.
            checker = new TELSAVEL.Net.Services.Probe.Lib.ResourceChecker((self) =>
            {
                if (get_caps_action == null) return;
                if (!get_caps_action.Complete) return;
                get_caps_action.start();

                Logger.write(null, eLogType.Debug, "Ping");
            }, 15000, 60000, 10000);
        }

        #region IDisposable

        /// <summary>
        /// Only forgets its profiles and does not dispose them; the driver is disposed and
        /// released.
        /// </summary>
        public void Dispose()
        {
            profiles.Clear();

            if (this.InterfaceDriver != null)
            {
                this.InterfaceDriver.Dispose();
                this.InterfaceDriver = null;
            }

            this.Service = null;
        }
        #endregion

        /// <summary>
        /// Asks the checker for an early check. status_updated calls this after a first failure,
        /// and ProfileKeeper.refresh calls it while the device is offline.
        /// </summary>
        public void refresh()
        {
            checker.refresh();
        }

        /// <summary>
        /// Предельное время в ms в течении которого устройство
        /// пытается установить связь.
        /// </summary>
        public int ConnectionTime { get { return checker.SearchTimeout; } set { checker.SearchTimeout = value; } }

        /// <summary>
        /// Maps directly to the checker's check interval.
        /// </summary>
        public int RefreshTime { get { return checker.CheckTimeout; } set { checker.CheckTimeout = value; } }

        /// <summary>
        /// Текущее состояние сервиса
        /// </summary>
        public ServiceStatus ServiceStatus { get; private set; }

        public ProbeService Service { get; private set; }
        public iNetAddress Address { get; private set; }
        public int VID { get; private set; }

        public bool Online { get { return State == eState.Online; } }

        public Model.Device ProbeDescription { get; private set; }
        public Tormeno.Net.Desc.iDevice DeviceDescription { get; private set; }

        public ProbeClient InterfaceDriver { get; private set; }

        public iLogNode Logger { get; private set; }


        /// <summary>
        /// Текущее состояние связи с устройством.
        /// </summary>
        public eState State
        {
            get { return state; }
            // Raises onStateChanged only when the value actually changes.
            private set
            {
                if (state == value) return;
                state = value;
                if (onStateChanged != null) onStateChanged(this);
            }
        }

        /// <summary>
        /// Событие на изменение состояния.
        /// </summary>
        public event Action<ProbeDevice> onStateChanged;

        #region profiles

        Dictionary<string, iProfile> profiles = new Dictionary<string, iProfile>();

        public IEnumerable<iProfile> Profiles { get { return profiles.Values; } }

        public iProfile getProfile(string name)
        {
            iProfile ret;
            if (profiles.TryGetValue(name, out ret)) return ret;
            return null;
        }

        /// <summary>
        /// Rejects null and duplicate names, so each name maps to one profile.
        /// </summary>
        public void addProfile(iProfile prof)
        {
            if (prof == null) throw new ArgumentNullException();
            if (getProfile(prof.Name) != null) throw new ArgumentException("Профиль с именем " + prof.Name + " уже существует.");

            profiles.Add(prof.Name, prof);
        }

        /// <summary>
        /// Removes by name, so any profile registered under the same name is removed.
        /// </summary>
        public bool removeProfile(iProfile prof)
        {
            if (prof == null) throw new ArgumentNullException();
            if (profiles.Remove(prof.Name)) return true;
            return false;
        }
        #endregion


        #region iSyncObject Members

        /// <summary>
        /// A zero step is ignored. The checker runs first, so a state change it causes is visible
        /// to the profiles in the same tick.
        /// </summary>
        public void tick(int dt)
        {
            if (dt == 0) return;
            checker.tick(dt);

            foreach (var p in profiles.Values) p.tick(dt);
        }
        #endregion


        /// <summary>
        /// Every result goes to the checker. A success resets the failure count, parses the status
        /// and tries connect. A failure matters only while Online: for example, a first failure
        /// gives fail_count 1 and an early re-check; a second consecutive failure gives 2 &gt; 1,
        /// resets the count and changes State. Failures while not online leave State unchanged.
        /// </summary>
        void status_updated(ResultCode rc, Tormeno.Net.Desc.Instance status)
        {
            checker.asyncTestResult(rc.Ok);
            if (rc.Ok)
            {
                fail_count = 0;
                ServiceStatus = new ServiceStatus(status);
                if (connect(ServiceStatus.vid)) State = eState.Online;
            }
            else
                if (Online)
                {//упс, что то пошло не так. обрыв связи.
                    fail_count++;
                    if (fail_count > 1)
                    {
                        fail_count = 0;
                        Logger.write(null, eLogType.Debug, "Отключаем probe-device из за повторной ошибки, rc:" + rc.ToString());
                        // An unknown-interface reply means the node answers but lacks Probe
                        // support.
                        if (rc.isOuroborosCode() && rc.getAsOuroborosCode() == eURBResultCode.UnknownInterface)
                            State = eState.UnsuportedDevice;
                        else
                            State = eState.MissingDevice;
                    }
                    else
                        checker.refresh();
                }
        }

        /// <summary>
        /// Returns false for VID 0 without changing State. Otherwise it looks up the probe
        /// description, the network description and that device's Probe interface. If any of these
        /// is missing, it clears ProbeDescription and sets UnsuportedDevice. On success it
        /// initializes the driver, and the caller then sets Online.
        /// </summary>
        bool connect(int vid)
        {
            if (vid == 0) return false;

            if (fixed_vid)
            {
                if (vid != VID)
                {
                    State = eState.WrongDeviceType;
                    return false;
                }
            }

            // Fast path: the same type is already bound, so the driver is not initialized again on
            // every successful ping.
            if (vid == VID && ProbeDescription != null) return true;
            ProbeDescription = Service.ProbeLibrary.getDevice(vid);

            if (ProbeDescription == null)
            {
                Logger.write(null, eLogType.Error, "Ошибка при подключении к устройству. В библиотеке описаний проб нет устройства с vid:" + vid);
                State = eState.UnsuportedDevice;
                return false;
            }

            this.DeviceDescription = Service.Net.Library.getDevice(vid);

            if (DeviceDescription == null)
            {
                Logger.write(null, eLogType.Error, "Ошибка при подключении к устройству. В библиотеке описаний нет устройства с vid:" + vid);
                ProbeDescription = null;
                State = eState.UnsuportedDevice;
                return false;
            }

            var inter = DeviceDescription.getInterface(WellKnownStuff.getInterfaceID(WellKnownInterface.Probe));
            if (inter == null)
            {
                Logger.write(null, eLogType.Error, "Ошибка при подключении к устройству. Устройство с vid:" + vid + " не имеет интерфейса Probe.");
                ProbeDescription = null;
                State = eState.UnsuportedDevice;
                return false;
            }

            // The driver's interface is typed by the reported VID, unlike the untyped ping
            // interface.
            var cinterface = new Tormeno.Net.FrontEnd.ClientInterface(Service.Net.Library, inter);
            cinterface.Point = Service.NetEndpoint;
            var rcinteface = new RemoteClientInterface(cinterface);
            rcinteface.Sender = SystemUser.Instance;
            rcinteface.VID = vid;
            rcinteface.Address = this.Address;

            this.InterfaceDriver.init(rcinteface);

            // VID is recorded only after the driver is initialized, so a device created with VID 0
            // adopts the reported type.
            this.VID = vid;
            return true;
        }
    }
}

namespace TELSAVEL.Net.Services.Probe {

    using System;
    using Tormeno.Net;
    using Driver;
    using Tormeno.Net.Log;
    using Lib;

    /// <summary>
    /// Реализация интерфейса профиля. 
    /// Профиль должен быть своболен в пределах сервиса, однако может быть присоединен к другому устройству - зеркалу.
    /// </summary>
    public class Profile : iProfile, Tormeno.Net.iSyncObject, iProbeDriverUser {
        
        /// <summary>
        /// Registers with the driver and the device before the keeper exists, so anything the
        /// driver delivers during construction runs before Keeper is assigned.
        /// </summary>
        public Profile(iProbeDevice dev, string name, int handle, uint pass, ProfileFlags flags, bool own) {
            Name = name;
            Handle = handle;
            Password = pass;
            Device = dev;
            Own = own;
            closed = false;
            Logger = new LogNode(dev.Logger, "Probe profile " + Name);
            Device.InterfaceDriver.registerProfile(this, Name);
            ((iProfileContainer)Device).addProfile(this);
            interpreter = new MessageInterpreter(Device.ProbeDescription.Library);
            // Keeper parameters are passed as 60000 and 30000; its callback sends a ping only
            // while the profile is still online, so a closed profile stops pinging.
            Keeper = new LinkKeeper(60000, 30000,
                                    lk => {
                                        if (!Online)
                                            return;
                                        control(eProfileAction.paPing);
                                    }
                                    );
        }

        /// <summary>
        /// Ядро жизни этого профиля
        /// </summary>
        public LinkKeeper Keeper { get; private set; }

        public int Handle { get; private set; }

        public string Name { get; private set; }

        public uint Password { get; private set; }

        /// <summary>
        /// true - Профиь открыт силами программы
        /// </summary>
        public bool Own { get; private set; }

        public event Action<iProfile, ProfileRuntimeException> onException;

        public event Action<iProfile, iMessage> onMessage;

        public iProbeDevice Device { get; private set; }

        public iLogNode Logger { get; private set; }

        /// <summary>
        /// Проверяет жив ли профиль
        /// </summary>
        public bool Online { get { return !closed && Keeper.Online; } }

        public bool Suspended { get; private set; }

        /// <summary>
        /// Drops the connection only on the transition from online to offline, so repeated ticks
        /// while offline do not raise ConnectionLost again.
        /// </summary>
        public void tick(int dt) {
            var before = Keeper.Online;
            Keeper.tick(dt);
            if (!Keeper.Online && before)
                dropConnection(eProfileConnectionLostReason.PingTimeout);
        }

        /// <summary>
        /// A profile still online is terminated rather than sent Goodbye, so the remote
        /// subscription is removed before the profile leaves the device and the driver.
        /// </summary>
        public void Dispose() {
            if (Online)
                terminate();
            ((iProfileContainer)Device).removeProfile(this);
            Device.InterfaceDriver.unregisterProfile(Name);
        }

        /// <summary>
        /// Получает состояние профиля
        /// </summary>
        public void getStatus(Action<ProbeResultCode, ProfileStatusResult> callback) {
            Device.InterfaceDriver.getProfileStatus(callback, Handle);
        }

        /// <summary>
        /// Закрывает профиль на стороне драйвера целиком. 
        /// Локальный объект Profile больше не может быть использован.
        /// Если была получена подписка, то профиль может быть переоткрыт в последующем указав ту же подписку.
        /// </summary>
        public void close(Action<ProbeResultCode> callback = null) {
            // Sends Goodbye (paDispose), marks the profile closed and raises ConnectionLost; the
            // callback gets the reply.
            dropConnection(eProfileConnectionLostReason.LocalUser, callback: callback);
        }

        /// <summary>
        /// Закрывает профиль на стороне драйвера целиком. 
        /// Локальный объект Profile больше не может быть использован.
        /// Отправляет вместо Goodbye команду терминации. 
        /// После принудительной терминации профиль не может быть переоткрыт по той же подписке, 
        /// так как обработчик терминации удаляет подписку.
        /// </summary>	
        public void terminate(Action<ProbeResultCode> callback = null) {
            // Sends paKill instead of paDispose; the callback gets the reply.
            dropConnection(eProfileConnectionLostReason.LocalUser, force: true, callback: callback);
        }

        /// <summary>
        /// Приостанавливает работу профиля
        /// </summary>
        public void suspend(Action<ProbeResultCode> callback = null) {
            control(eProfileAction.paSuspend, 0, callback);
        }

        /// <summary>
        /// Возобновляет работу профиля
        /// </summary>
        public void resume(Action<ProbeResultCode> callback = null) {
            control(eProfileAction.paResume, 0, callback);
        }

        /// <summary>
        /// Меняет приоритет исполнения задач профиля на рассылке
        /// </summary>
        public void changePriority(ePriority p, Action<ProbeResultCode> callback = null) {
            // Any value not listed in the switch falls back to normal priority.
            var action = eProfileAction.paChangeProfilePriorityToNormal;
            switch (p) {
                case ePriority.Hi: action = eProfileAction.paChangeProfilePriorityToHi; break;
                case ePriority.Low: action = eProfileAction.paChangeProfilePriorityToLow; break;
                case ePriority.Normal: action = eProfileAction.paChangeProfilePriorityToNormal; break;
                case ePriority.Realtime: action = eProfileAction.paChangeProfilePriorityToRealtime; break;
            }
            control(action, 0, callback);
        }

        public void changeAirPolicy(eAirPolicy p, Action<ProbeResultCode> callback = null) {
            // Any value not listed in the switch falls back to the yellow level.
            var action = eProfileAction.paChangeAirPolicyToYellowLevel;
            switch (p) {
                case eAirPolicy.GreenLevel: action = eProfileAction.paChangeAirPolicyToGreenLevel; break;
                case eAirPolicy.OrangeLevel: action = eProfileAction.paChangeAirPolicyToOrangeLevel; break;
                case eAirPolicy.RedLevel: action = eProfileAction.paChangeAirPolicyToRedLevel; break;
                case eAirPolicy.YellowLevel: action = eProfileAction.paChangeAirPolicyToYellowLevel; break;
            }
            control(action, 0, callback);
        }


        public void changeTopicsFilter(int topics_map, Action<ProbeResultCode> callback = null) {
            control(eProfileAction.paChangeTopicsFilter, topics_map, callback);
        }

        /// <summary>
        /// Выпоняет команду профилю
        /// </summary>
        public void control(eProfileAction action, int arg = 0, Action<ProbeResultCode> callback = null) {
            // Every command result passes through checkProbeResultCode first, so a failing reply
            // can close the profile before the caller's callback runs.
            Device.InterfaceDriver.controlProfile((prc) => {
                checkProbeResultCode(prc);
                callback?.Invoke(prc);
            }, Handle, Password, action, arg);
        }

        /// <summary>
        /// Обработчик уведомлений профиля
        /// </summary>
        void iProbeDriverUser.incomingNotice(eProfileNotice note, int arg) {
            // Any notice counts as life for the keeper, including Goodbye and Exception.
            Keeper.incoming();
            switch (note) {
                case eProfileNotice.Suspend: {
                    Suspended = true;
                } break;
                case eProfileNotice.Resume: {
                    Suspended = false;
                }
                break;
                case eProfileNotice.Goodbye: {
                    // Logging failures are swallowed so that a Goodbye always reaches
                    // dropConnection.
                    try {
                        Logger.write(this, eLogType.Info, "Profile remote Goodbye notice, reason:" + (eProfileCloseReason)arg + " profile:" + ToString());
                    }
                    catch {
                    }
                    dropConnection(eProfileConnectionLostReason.RemoteGoodbyeSignal);
                }
                break;
                case eProfileNotice.Exception: {
                    Logger.write(this, eLogType.Error, "Profile exception notice, code:" + arg + " profile:" + ToString());
                }
                break;
                case eProfileNotice.Ping: {
                    // The pong goes through control, so a failed pong is checked like any other
                    // command.
                    control(eProfileAction.paPong);
                } break;
            }
        }

        /// <summary>
        /// Обработчик входящего сообщения
        /// </summary>
        void iProbeDriverUser.incomingMessage(IncomingMessage msg) {
            // Marks activity even when nobody listens, which keeps the ping timeout from firing.
            Keeper.incoming();
            if (onMessage == null)
                return;
            onMessage(this, interpreter.interpret(msg));
        }

        /// <summary>
        /// Обработчик исключений
        /// </summary>
        void iProbeDriverUser.exception(Exception e) {
            if (onException != null)
                onException(this, new ProfileRuntimeException(this, "Исключение при разборе сообщения", e));
        }

        public override string ToString() {
            return (Device == null ? string.Empty : Device.Address.ToString()) + "." + Name;
        }

        /// <summary>
        /// Runs once; later calls return at once. closed is set before the remote command is issued,
        /// so a failing reply, even a synchronous one, does not re-enter here.
        /// </summary>
        void dropConnection(eProfileConnectionLostReason rs, bool skipRemoteSync = false, bool force = false, Action<ProbeResultCode> callback = null) {
            if (closed)
                return;
            closed = true;
            if (!skipRemoteSync)
                control(force ? eProfileAction.paKill : eProfileAction.paDispose, 0, callback);
            if (onException != null)
                onException(this, new ConnectionLost(this, rs));
        }

        void checkProbeResultCode(ProbeResultCode prc) {
            if (prc.Ok)
                return;
            if (onException != null)
                onException(this, new NotOkResultCode(this, prc));
            // Only an unknown profile or a wrong password closes the profile; other profile errors
            // are only reported.
            if (prc.IsProfileError) {
                if (prc.ProfileResultCode == eProfileResultCode.UnknownProfile || prc.ProfileResultCode == eProfileResultCode.WrongPassword) {
                    dropConnection(eProfileConnectionLostReason.ProfileResultCode);
                }
            }
            else if (prc.IsTransportError) {
                // Send timeouts and transport-level codes leave the profile open and rely on the
                // ping keeper; any other transport error closes it.
                if (prc.NetResultCode.Equals(eNetResult.MessageNotSentTimeout)) {
                }
                else if (prc.NetResultCode.isTransportCode()) {
                }
                else {// Если это не ошибка сетевого уровня или транспортного
                    dropConnection(eProfileConnectionLostReason.NetError);
                }
            }
        }

        bool closed;
        MessageInterpreter interpreter;
    }
}

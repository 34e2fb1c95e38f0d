using Tormeno.Net;
using Tormeno.Net.Log;
using System;
using System.Linq;

namespace TELSAVEL.Net.Services.Probe {
	
	/// <summary>
	/// Поддерживает профиль рабочим.
	/// Реализует алгоритм удержания профиля в рабочем состоянии. 
	/// Профиль может погибнуть из-за таймаута пинга или завершения на удаленном узле. 
	/// Данный класс автоматически восстанавливает профиль.
	/// Цель класса обеспечить более простую работу программе и уменьшить кол-во обработчиков исключений.
	/// </summary>
	public class ProfileKeeper: Tormeno.Net.Log.iLogger {

		public enum eState {
			Offline,
			Connect,
			Online,
			Recovery,
		}
		
		/// <summary>
		/// Auto-recovery is on and the retry delay is 10000 by default; ProfilePingTimeout stays 0
		/// until set.
		/// </summary>
		public ProfileKeeper(ProfileWizard wizard) {
			ProfileWizard = wizard;
			Device = wizard.Device;
			Logger = new Tormeno.Net.Log.LogNode(null, "ProfileKeeper");
			auto_recovery_flag = true;
			RecoveryTimeout = 10000;
			State = eState.Offline;
			reopening = false;
		}

		/// <summary>
		/// true - Выполнять автоматический набор команд для переоткрытия профиля
		/// </summary>
		public bool AutoRecover {
			get { return auto_recovery_flag; }
			// Turning auto-recovery back on clears reopening, so the next offline tick reopens
			// even after a lost profile.
			set {
				auto_recovery_flag = value;
				if (auto_recovery_flag)
					reopening = false;
			}
		}

		/// <summary>
		/// Настройки переподключения после ошибки
		/// </summary>
		public int RecoveryTimeout { get; set; }

		public int ProfilePingTimeout { get; set; }

		public event Action<ProfileKeeper> onStateChanged;

		/// <summary>
		/// Переподключаемый профиль
		/// </summary>
		public iProfile Profile { get; private set; }

		/// <summary>
		/// Ассистент (объект помощник) использующийся для (пере)подключения
		/// </summary>
		public ProfileWizard ProfileWizard { get; private set; }

		/// <summary>
		/// Устройство на котором размещен профиль
		/// </summary>
		public iProbeDevice Device { get; private set; }

		public event Action<iProfile, ProfileRuntimeException> onException;

		public event Action<iProfile, iMessage> onMessage;

		public eState State {
			get { return state; }
			private set {
				if (state == value)
					return;
				state = value;
				onStateChanged?.Invoke(this);
			}
		}

		public void Dispose() {
			State = eState.Offline;
			Profile?.Dispose();
			Profile = null;
		}

		/// <summary>
		/// Заставляет сервис произвести переподключение в удобное для сервиса время.
		/// </summary>
		public void refresh() {
			if (!Device.Online) {
				Device.refresh();
			}
			else {
				timer = 0;
			}
		}

		/// <summary>
		/// State machine: Offline waits out the timer and a live device, Connect drives the wizard,
		/// Online watches the profile until it dies.
		/// </summary>
		public void tick(int dt) {
			switch (state) {
				case eState.Offline: {
						// A timer at zero or below means no delay, so refresh setting it to 0
						// reopens on the next tick.
						if (timer > 0) {
							timer -= dt;
							if (timer > 0)
								break;
						}
						if (Device.Online)
							if (AutoRecover || !reopening) { // Если устройство online и надо перезапускать профиль
								// The wizard is reset and the old profile released before a new
								// attempt so a stale result is not reused.
								ProfileWizard.reset();
								_close();
								State = eState.Connect;
								Logger.write(null, eLogType.Info, "Запущено создание профиля " + ProfileWizard.Device.Address + "." + ProfileWizard.Name);
							}
					}
					break;
				case eState.Connect: {
						ProfileWizard.tick(dt);
						if (ProfileWizard.Complete) {
							if (ProfileWizard.Result.Ok) {
								Profile = ProfileWizard.Result.Profile;
								Profile.Keeper.PingTimeout = ProfilePingTimeout;
								// The offline timeout is twice the ping timeout, e.g. a ping
								// timeout of 15000 gives 30000.
								Profile.Keeper.OfflineTimeout = ProfilePingTimeout * 2;
								Profile.onMessage += Profile_onMessage;
								Profile.onException += Profile_onException;
								Profile.Logger.Parent = Logger;
								Logger.write(null, eLogType.Info, "Открыт профиль " + Profile.ToString());
								State = eState.Online;
							}
							else {
								Logger.write(null, eLogType.Info, string.Format("Ошибка при открытии профиля {0}, {1} ", ProfileWizard.Name,string.Join(",",ProfileWizard.Result.Exceptions.Select(e=>e.ToString()))));
								// A failed open waits RecoveryTimeout before the next attempt
								// instead of retrying every tick.
								timer = RecoveryTimeout;
								State = eState.Offline;
								if (onException != null)
									foreach (var e in ProfileWizard.Result.Exceptions)
										onException(null, e);
							}
						}
					}
					break;
				case eState.Online: {
						Profile?.tick(dt);
						// Profile is ticked first so a ping timeout found in this tick is handled
						// right away.
						if ((Profile == null) || (!Profile.Online)) {
							// Profile is null when the first branch of the condition holds, so the
							// log line must not dereference it there.
							Logger.write(null, eLogType.Info, "Закрыт профиль " + Profile?.ToString());
							reopening = true;
							State = eState.Offline;
							timer = RecoveryTimeout;
							_close();
						}
					}
					break;
			}
		}

		/// <summary>
		/// Forwards profile events so subscribers survive profile replacement.
		/// </summary>
		void Profile_onException(iProfile arg1, ProfileRuntimeException arg2) {
			onException?.Invoke(arg1, arg2);
		}

		void Profile_onMessage(iProfile arg1, iMessage arg2) {
			onMessage?.Invoke(arg1, arg2);
		}

		public Tormeno.Net.Log.iLogNode Logger { get; private set; }

		/// <summary>
		/// Handlers are detached before Dispose so the ConnectionLost raised while disposing does
		/// not reach keeper subscribers.
		/// </summary>
		void _close() {
			if (Profile != null) {
				Profile.onException -= Profile_onException;
				Profile.onMessage -= Profile_onMessage;
				Profile.Dispose();
				Profile = null;
			}
		}

		eState state;
		int timer;
		bool reopening;
		bool auto_recovery_flag;
	}
}

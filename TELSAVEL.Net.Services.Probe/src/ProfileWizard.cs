using System;
using System.Collections.Generic;
using TELSAVEL.Net.Services.Probe.Driver;

namespace TELSAVEL.Net.Services.Probe
{
    /// <summary>
    /// Результат выполнения шага построения (поработки) профиля
    /// </summary>
    public class ProfileWizardResult {
		
		public ProfileWizardResult(iProfile p) {
			profile = p;
		}

		/// <summary>
		/// A failed result holds at least one exception, so Profile can rethrow the first one.
		/// </summary>
		public ProfileWizardResult(ProfileRuntimeException e) {
			ex_list = new List<ProfileRuntimeException>();
			ex_list.Add(e);
			Exceptions = ex_list;
		}

		public ProfileWizardResult(IEnumerable<ProfileRuntimeException> e) {
			ex_list = new List<ProfileRuntimeException>(e);
			Exceptions = ex_list;
		}

		/// <summary>
		/// Созданный в рамках данного ассистента профиль. 
		/// В неуспешном результате ассистента выбрасывает исключение.
		/// Происходит только если Ok = false
		/// </summary>
		/// <exception cref="ProfileRuntimeException">Если в результате ассистента выбросило ошибку</exception>
		public iProfile Profile {
			// Reading Profile on a failed result throws the first stored exception.
			get {
				if (profile == null)
					throw ex_list[0];
				return profile;
			}
		}

		/// <summary>
		/// Проверяет завершился ли шаг успешно.true - да, false - неудачно
		/// </summary>
		public bool Ok {
			get { return profile != null; }
		}

		public IEnumerable<ProfileRuntimeException> Exceptions { get; private set; }

		iProfile profile;
		List<ProfileRuntimeException> ex_list;
	}

	/// <summary>
	/// Ассистент профиля. Помощник в создании и настройке профиля.
	/// </summary>
	public class ProfileWizard:iProfileWizard {
		public delegate iProfile ProfileFactory(iProbeDevice device, string name, int handle, uint password, ProfileFlags flags, bool own);

		public ProfileFactory Factory { get; private set; }

		public const int cWatchdogTimeout = 5000;

		public ProfileWizard(iProbeDevice dev, string name, uint pass=0, ProfileFactory factory=null, Action<ProfileWizard> callback = null) {
			Callback = callback;
			Device = dev;
			Name = name;
			Password = pass;
			Factory = factory;
			Complete = false;
			WatchdogTimer = cWatchdogTimeout;
		}

		/// <summary>
		/// Обработчик завершения выполнения шага
		/// </summary>
		public Action<ProfileWizard> Callback { get; set; }

		/// <summary>
		/// Устройство для работы ассистента
		/// </summary>
		public iProbeDevice Device { get; private set; }

		/// <summary>
		/// Имя профиля
		/// </summary>
		public string Name { get; private set; }
		
		/// <summary>
		/// Пароль профиля
		/// </summary>
		public uint Password { get; private set; }

		/// <summary>
		/// Сторожевой таймер ассистента. Ассистент принудительно прекращает свою работу досрочно по истечению таймаута, завершая работу с ошибкой.
		/// </summary>
		public int WatchdogTimer { get; set; }

		/// <summary>
		/// Проверяет выполнен ли шаг. Проверяется перед использованием tick
		/// </summary>
		public bool Complete { get; private set; }

		/// <summary>
		/// Результат работы ассистента. Результат кэшируется.
		/// </summary>
		public ProfileWizardResult Result { get; private set; }

		/// <summary>
		/// Проверяет выполнен ли данный шаг. 
		/// Обязательно проверять свойство Complete, прежде чем читать результат. Иначе результат всегда будет нерелевантный
		/// </summary>
		public virtual void tick(int dt) {
			// Counts down only while positive; subclasses treat a value at or below zero as
			// expiry.
			if (WatchdogTimer <= 0)
				return;
			WatchdogTimer -= dt;
		}

		/// <summary>
		/// Если шаг был завершен разрешает его запуск заново. Сбрасывает сторожи
		/// </summary>
		public virtual void reset() {
			// Clears the accumulated exceptions so one attempt's errors do not carry into the next
			// result.
			Result = null;
			Complete = false;
			WatchdogTimer = cWatchdogTimeout;
			exceptions?.Clear();
		}

		/// <summary>
		/// Callback runs before Complete is set, so inside the callback Complete is still false.
		/// </summary>
		protected void complete(iProfile result) {
			Result = new ProfileWizardResult(result);
			Callback?.Invoke(this);
			Complete = true;
		}

		/// <summary>
		/// A null argument is added to the list, so a failure result may hold a null entry.
		/// </summary>
		protected void complete(ProfileRuntimeException e = null) {
			addException(e);
			Result = new ProfileWizardResult(exceptions);
			Callback?.Invoke(this);
			Complete = true;
		}

		protected void addException(ProfileRuntimeException e) {
			if (exceptions == null)
				exceptions=new List<ProfileRuntimeException>();
			exceptions.Add(e);
		}

		List<ProfileRuntimeException> exceptions;
	
	}

	/// <summary>
	/// Ассистент профиля. Помощник в создании и настройке профиля.
	/// </summary>
	public class GeneralProfileWizard : ProfileWizard {
				
		public GeneralProfileWizard(iProbeDevice dev, string name, ProfileConfig pc, TranslaterConfig tc, uint pass=0, ProfileFactory factory = null, Action<ProfileWizard> callback = null)
			: base(dev, name, pass, factory, callback) {
			ProfileConf = pc;
			TranslaterConf = tc;
			state = eState.Open;
		}

		public ProfileConfig ProfileConf { get; set; }

		public TranslaterConfig TranslaterConf { get; set; }

		public override void reset() {
			base.reset();
			state = eState.Open;
		}

		public override void tick(int dt) {
			// A zero step is ignored, so it neither spends the watchdog nor advances the steps.
			if (dt == 0)
				return;
			base.tick(dt);
			// After expiry every further tick completes again with a new timeout exception until
			// reset.
			if (WatchdogTimer <= 0) {
				complete(new OpenProfileTimeoutException(Device, Name));
				return;
			}
			switch (state) {
				case eState.Open: {
						if (!Device.Online)
							break;
						// Wait is set before the call so the next ticks do not open twice while
						// the reply is pending.
						state=eState.Wait;
						Device.InterfaceDriver.openProfile((rc, handle, flags) => {
							if (!rc.Ok) {
								complete(new OpenMethodResultCodeException(rc, Device, Name));
								state = eState.Complete;
							}
							else {
								this.handle = handle;
								this.flags = flags;
								// An already running profile is used as is and marked not own;
								// otherwise it is started and marked own.
								if (flags.isReady()) {
									complete(makeProfile(Device, Name, handle, Password, flags, false));
									state = eState.Complete;
								}
								else
									state = eState.Start;
							}
							},Name, Password, true);
					}
					break;
				case eState.Start: {
						state=eState.Wait;
						Device.InterfaceDriver.start1Profile((rc) => {
							// AlreadyRunning counts as success, since the profile is usable either
							// way.
							if (!rc.Ok && !rc.Equal(eProfileResultCode.AlreadyRunning))
								complete(new Start1MethodResultCodeException(rc, Device, Name));
							else {
								var prof=makeProfile(Device, Name, this.handle, Password, this.flags, true);
								complete(prof);
							}
							state=eState.Complete;
						}, this.handle, Password, ProfileConf,TranslaterConf);
					}
					break;
			}
		}

		iProfile makeProfile(iProbeDevice device, string name, int handle, uint password, ProfileFlags flags, bool own) {
			return Factory!=null ?
				Factory(device, name, handle, password, flags, own):
				new Profile(device, name, handle, password, flags, own);
		}

		eState state;
		int handle;
		TELSAVEL.Net.Services.Probe.Driver.ProfileFlags flags;

		enum eState {
			Open,Start,Wait,Complete
		}
	}
}

using Tormeno.Net;
using Tormeno.Net.Log;
using TELSAVEL.Net.Services.Probe.Driver;
using System;


namespace TELSAVEL.Net.Services.Probe {
#if false // second copy of ProfileRuntimeException; the built one is in ProfileKeeper.cs (it carries the Profile that ConnectionLost and NotOkResultCode read)
	/// <summary>
	/// Исключение в ходе исполнения работы сервиса
	/// </summary>
	public class ProfileRuntimeException: LogMessage {

		/// <summary>
		/// All profile errors are log messages of type Error with the passed sender.
		/// </summary>
		public ProfileRuntimeException(object sender, string msg, Exception inner_exception = null): 
			base(sender,eLogType.Error, 1, msg, inner_exception) {
		}
	}
#endif

	public class OpenProfileTimeoutException : ProfileRuntimeException {

		public OpenProfileTimeoutException(iProbeDevice dev, string name)
			: base(null, "Время ожидания открытия профиля истекло, profileName:" + name + " addr:" + dev.Address) {
		}

	}
	
	/// <summary>
	/// Исключение для методов, возвращающих ProbeResultCode
	/// </summary>
	public class ResultCodeException : ProfileRuntimeException {

		/// <summary>
		/// Holds the failing result code, device and profile name for the log text.
		/// </summary>
		public ResultCodeException(ProbeResultCode prc, iProbeDevice dev, string name, string msg) : 
			base(null, msg) {
			ResultCode = prc;
			Device = dev;
			ProfileName = name;
		}

		public ProbeResultCode ResultCode { get; private set; }

		public iProbeDevice Device { get; private set; }

		public string ProfileName { get; private set; }

		/// <summary>
		/// Device must be non-null or ToString throws.
		/// </summary>
		public override string ToString() {
			return String.Format("{0} Addr:{1} Profile:{2} RC:{3}", Message, Device.Address, ProfileName, ResultCode);
		}
	}
		
	public class OpenMethodResultCodeException : ResultCodeException {
		public OpenMethodResultCodeException(ProbeResultCode prc, iProbeDevice dev, string name) : base(prc, dev, name, "Ошибка при открытии профиля"){
		}
	}

	public class Start1MethodResultCodeException : ResultCodeException {
		public Start1MethodResultCodeException(ProbeResultCode prc, iProbeDevice dev, string name)
			: base(prc, dev, name, "Ошибка при запуске профиля") {
		}
	}
}

/*
 * Validator that gathers the exceptions logged by every interface of every device in a library
 * into its own log, and reports failure when that log holds any.
 */
using System;
using Tormeno.Net.Desc;
using Tormeno.UDDB;

namespace Tormeno.Net.Desc {
	[DSLValidatorAttribute()]
	public class DeviceLibraryValidator : iValidator, iExceptionLogger<Exception> {
		public DeviceLibraryValidator()
		{
			ExceptionLog = new ExceptionLog();
		}

		public string Name {
			get {
				return "uddb-internal";
			}
		}

		/// <summary>
		/// The log is never cleared here, so exceptions from an earlier call keep later calls
		/// failing.
		/// </summary>
		public eValidationTestResult test(iDeviceLibrary ctx) {
			foreach (iDevice d in ctx.Devices) {
				foreach (iInterface i in d.Interfaces) {
					foreach (var e in i.ExceptionLog.Exceptions) {
						ExceptionLog.addException(e);
					}
				}
			}

			if (!ExceptionLog.Empty) return eValidationTestResult.Failed;
			return eValidationTestResult.Passed ;
		}

		public iExceptionLog<Exception> ExceptionLog
		{
			get; private set;
		}
	}

	
}

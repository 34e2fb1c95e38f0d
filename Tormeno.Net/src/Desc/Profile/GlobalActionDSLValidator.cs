/*
 * Validates global action descriptions by building a GlobalActionLibrary over the given device
 * library, copying every exception it logged into this validator's own log, and returning Failed
 * if the log is not empty.
 */
using System;

using Tormeno.UDDB;

namespace Tormeno.Net.Desc.Profile
    {
    [DSLValidator]
    public class GlobalActionDSLValidator : iValidator,
                                            iExceptionLogger<Exception>
        {
        public GlobalActionDSLValidator()
            {
            ExceptionLog = new ExceptionLog();
            }

        public string Name { get { return "GlobalAction DSL"; } }

        public iExceptionLog<Exception> ExceptionLog { get; }

        public eValidationTestResult test(iDeviceLibrary ctx)
            {
            GlobalActionLibrary library = new GlobalActionLibrary(ctx);
            foreach (Exception ex in library.ExceptionLog.Exceptions)
                ExceptionLog.addException(ex);

            // The log is created only in the constructor and nothing here clears it, so exceptions
            // from earlier calls to test also make later calls fail.
            if (ExceptionLog.Empty == false)
                return eValidationTestResult.Failed;

            return eValidationTestResult.Passed;
            }
        }
    }

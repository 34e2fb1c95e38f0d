using System;

namespace Tormeno.Net.Desc
{
    /// <summary>
    /// Unknown is first, so an untouched result is neither passed nor failed.
    /// </summary>
    public enum eValidationTestResult
    {
        Unknown, Failed, Passed,
        // Names other parts use for the same results.
        Fail = Failed, Pass = Passed
    }

    public interface iValidator : iExceptionLogger<Exception>
    {
        string Name { get; }
        eValidationTestResult test(iDeviceLibrary ctx);
    }
}

using System;

namespace Tormeno.Net.Desc
{
    /// <summary>
    /// Marks an iValidator class that checks the device descriptions; validator hosts find them by
    /// this attribute and create them with their parameterless constructor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class DSLValidatorAttribute : System.Attribute
    {
    }
}

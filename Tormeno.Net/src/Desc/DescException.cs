/*
 * Exceptions for errors in descriptions: DescException can carry the device, interface and entity
 * involved, and ToString joins them into a dotted location in front of the message.
 */
using System;
using System.Text;
namespace Tormeno.Net.Desc
{
// -----------------------------------------------------------------

public class DescException : Exception
{
    public DescException(string msg, Exception inner = null):  base( msg, inner) {}

    public iInterface  Interface { get; set; }
    public iDevice     Device { get; set; }
    public iEntity     Entity { get; set; }

    /// <summary>
    /// Only the location and Message are shown, not the inner exception or the stack trace. For
    /// example, Device "d1" and Entity "x" with no interface give "d1.x msg". The space is always
    /// added, so with no context the result is " msg".
    /// </summary>
    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();

        if ( Device != null) sb.Append( Device.Name);
        if ( Interface != null)
        {
            if ( sb.Length != 0) sb.Append('.');
            sb.Append( Interface.Name);
        }

        if ( Entity != null) {
            if ( sb.Length != 0) sb.Append('.');
            sb.Append( Entity.Name);
        }

        sb.Append(' ');
        sb.Append(Message);

        return  sb.ToString();

    }
}

// -----------------------------------------------------------------

public class DescriptionDependeciesException : Exception
{
    public DescriptionDependeciesException(string msg, Exception inner = null):  base( msg, inner) {}
}

// -----------------------------------------------------------------

}

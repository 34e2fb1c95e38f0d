/*
 * Message classes in declared order, from Debug as 0 to Error as 4.
 */
namespace Tormeno.Net.Driver.EVENT
{
    public enum eMessageClass
    {
        Debug, Trace, Info, Warning, Error
    }
}

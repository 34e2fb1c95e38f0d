/*
 * Declares the VorModVoltage type, which has no members.
 */
namespace ElbeBex.UrbNet
{
    public class VorModVoltage
    {
    }
}

/*
 * Declares VorAmpVoltage as an empty public class with no members.
 */
namespace ElbeBex.UrbNet {
    public class VorAmpVoltage {
    }
}

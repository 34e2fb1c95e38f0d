/*
 * Immutable carrier for a single mismatch flag set at construction.
 */
namespace ElbeBex.DmRcu
{
    public class DeviceTypeMismathArg
    {
        public DeviceTypeMismathArg(bool isMismath)
        {
            IsMismath = isMismath;
        }

        public bool IsMismath { get; }
    }
}

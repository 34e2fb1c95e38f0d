/*
 * Holds error information for two kits and fills each one from its own sub-instance, scauseAl_One
 * or scauseAl_Two, of the received structure.
 */
using Tormeno.Net.Desc;

namespace ElbeBex.UrbNet
{
    public class MarkerErrorState : IUrbDeserializable
    {
        /// <summary>
        /// Both kits exist before DeserializeFrom runs, which calls into them directly.
        /// </summary>
        public MarkerErrorState()
        {
            Kit1 = new MarkerKitErrorInfo();
            Kit2 = new MarkerKitErrorInfo();
        }

        public void DeserializeFrom(Tormeno.Net.Desc.Instance inst)
        {
            Kit1.DeserializeFrom(inst.Value.scauseAl_One);
            Kit2.DeserializeFrom(inst.Value.scauseAl_Two);
        }

        public MarkerKitErrorInfo Kit1 { get; private set; }
        public MarkerKitErrorInfo Kit2 { get; private set; }

    }
}

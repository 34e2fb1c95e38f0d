/*
 * Gives the bitfield combobox model its own view type, reusing ComboboxInstanceView's behaviour.
 */
namespace ElbeBex.View
{
    public class ComboboxBitfieldInstanceView : ComboboxInstanceView
    {
        public ComboboxBitfieldInstanceView()
        {
        }
    }
}

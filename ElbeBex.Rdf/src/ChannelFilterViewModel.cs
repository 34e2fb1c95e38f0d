/*
 * Keeps a 16-channel selection as a bitmask, with bit i standing for channel i+1, next to 16
 * checkbox rows. Setting Filter redraws every row from the mask, whereas CheckDirection and
 * UncheckDirection change only the mask. The mask is always read and written through volatile
 * access.
 */
using System.Threading;
using Caliburn.Micro;

namespace ElbeBex.Rdf
{
    public class ChannelFilterViewModel : Conductor<ChannelFilterItemViewModel>.Collection.AllActive
    {
        private int _group;

        public ChannelFilterViewModel()
        {
            for (int i = 0; i < 16; i++)
                ActivateItem(new ChannelFilterItemViewModel());
        }

        public void CheckDirection(int index)
        {
            int group = Filter;

            group |= 1 << index;

            Thread.VolatileWrite(ref _group, group);
        }

        public void UncheckDirection(int index)
        {
            int group = Filter;

            group &= ~(1 << index);

            Thread.VolatileWrite(ref _group, group);
        }

        public int Filter
        {
            get { return Thread.VolatileRead(ref _group); }
            set
            {
                UpdateGroups(value);
                Thread.VolatileWrite(ref _group, value);
            }
        }

        public bool IsSelected(int channelNumber)
        {
            int group = Thread.VolatileRead(ref _group);
            // Channel numbers are 1-based: 1 tests bit 0 and 16 tests bit 15; 0, negatives and
            // anything above 16 return false.
            if (channelNumber <= 0 || channelNumber >16)
                return false;
            return ((1 << (channelNumber-1)) & group) > 0;
        }

        private void UpdateGroups(int value)
        {
            for (var i = 0; i < 16; i++)
                Items[i].IsChecked = (value & (1 << i)) >0;
        }
    }
}

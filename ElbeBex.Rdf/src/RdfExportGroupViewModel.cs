/*
 * Models one export group as a channel mask plus 16 checkbox rows, with row i for bit i. Setting
 * GroupId stores the mask and redraws the rows; CheckDirection and UncheckDirection flip a single
 * bit without touching rows. Group is the ordinal used for the group's title.
 */
using Caliburn.Micro;

namespace ElbeBex.Rdf
{
    public class RdfExportGroupViewModel : Conductor<RdfExportGroupItemViewModel>.Collection.AllActive, IHaveDisplayName
    {
        private int _group;

        public RdfExportGroupViewModel()
        {
            for (int i = 0; i < 16; i++)
                ActivateItem(new RdfExportGroupItemViewModel());
        }

        public void CheckDirection(int index)
        {
             _group |= 1 << index;
        }

        public void UncheckDirection(int index)
        {
             _group &= ~(1 << index);
        }

        public ushort GroupId
        {
            get { return (ushort)_group; }
            set
            {
                _group = value;
                UpdateGroups(value);
            }
        }

        public int Group { get; set; }

        private void UpdateGroups(int value)
        {
            for (var i = 0; i < 16; i++)
                Items[i].IsChecked = (value & (1 << i)) >0;
        }
    }
}

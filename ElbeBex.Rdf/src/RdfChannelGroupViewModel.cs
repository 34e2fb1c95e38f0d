/*
 * Edits a list of export groups, each a 16-bit channel mask, held as child screens with one active
 * at a time. GroupId is the array form: setting it resizes the list to match and pushes each mask
 * into its group, and Close rebuilds it from the groups, warns about gaps and closes with a true
 * result.
 */
using System.Collections.Specialized;
using System.Linq;
using Caliburn.Micro;
using ElbeBex.View;

namespace ElbeBex.Rdf
{
    public class RdfChannelGroupViewModel: Conductor<RdfExportGroupViewModel>.Collection.OneActive
    {
        private bool _canAddNew;
        private ushort[] _groupId;

        public RdfChannelGroupViewModel()
        {
            Items.CollectionChanged += ItemsCollectionChanged;
            // The list starts empty and an empty GroupId changes nothing, so AddNew is open from the start.
            CanAddNew = true;
        }

        private void ItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Recomputed on every list change; 16 groups closes AddNew, and fewer opens it again.
            CanAddNew = Items.Count < 16;
        }

        public bool CanAddNew
        {
            get { return _canAddNew; }
            set
            {
                if (value.Equals(_canAddNew)) return;
                _canAddNew = value;
                NotifyOfPropertyChange(()=>CanAddNew);
            }
        }

        public ushort[] GroupId
        {
            get { return _groupId; }
            set
            {
                _groupId = value;
                UpdateGroups(_groupId);
            }
        }

        private void UpdateGroups(ushort[] value)
        {
            if (value == null)
            {
                Items.Clear();
                return;
            }

            // Missing groups are appended through AddNew and extras dropped from the end, so index
            // i always carries value[i].
            while (Items.Count< value.Length)
                AddNew();

            while (Items.Count > value.Length)
                Items.Remove( Items.Last());

            for (int i = 0; i < Items.Count; i++)
                Items[i].GroupId = value[i];
        }

        public void RemoveItem(RdfExportGroupViewModel item)
        {
            DeactivateItem(item, true);
        }

        public RdfExportGroupViewModel AddNew()
        {
            var newItem = new RdfExportGroupViewModel();
            // Numbered one past the current count, so the third added group becomes 3 and is
            // titled with that number.
            newItem.Group = (ushort)(Items.Count + 1);
            newItem.DisplayName = "Группа №" + newItem.Group;
            ActivateItem(newItem);
            return newItem;
        }

        public void Close()
        {
            GroupId = Items.Select(d => d.GroupId).ToArray();

            if (Items.Count == 0)
            {
                IoC.Get<IWindowManager>().ShowWarning("Внимание",
                    "Внимание! Вы не задали ни одну групп трансляции. ", null);
            }

            // Lists channels 1 to 16 with no bit set in any group; masks 0x0003 and 0x0004, for
            // example, cover channels 1 to 3, so 4 to 16 are listed.
            var ungroupedChannels = Enumerable.Range(0, 16).Where(i => !Items.Any(d => (d.GroupId & (1 << i)) > 0)).Select(c => c + 1).ToList();
            if (ungroupedChannels.Count > 0)
                IoC.Get<IWindowManager>().ShowWarning("Внимание",
                    $"Внимание! Канал(ы) '{string.Join(",", ungroupedChannels)}' не включены ни в одну из групп трансляции.\n", null);
            TryClose(true);
        }

        public void Cancel()
        {
            TryClose(false);
        }

    }
}

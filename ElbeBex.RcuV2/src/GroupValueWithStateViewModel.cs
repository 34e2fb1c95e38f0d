/*
 * Keeps a group of ValueWithStateViewModel items keyed by display name, and the indexer creates a
 * missing item on first lookup. Lookups and bulk resets lock the same object, so they do not
 * interleave.
 */
using System;
using System.Linq;

namespace ElbeBex.RcuV2
{
    public class GroupValueWithStateViewModel : GroupBoxViewModel
    {
        private readonly object _sync = new object();


        public ValueWithStateViewModel this[string title]
        {
            get { return GetOrCreate(title); }
        }


        private ValueWithStateViewModel GetOrCreate(string title)
        {
            lock (_sync)
            {
                // Titles match by exact string equality, and the cast expects every item in Items
                // to be a ValueWithStateViewModel.
                var value = Items.FirstOrDefault(c => c.DisplayName == title);
                if (value != null) return (ValueWithStateViewModel)value;
                var result = new ValueWithStateViewModel { DisplayName = title };
                Items.Add(result);
                return result;
            }
        }


        public void SetToUnknown(Func<ValueWithStateViewModel, bool> filter = null)
        {
            // A null filter selects every item.
            filter = filter ?? (model => true);
            lock (_sync)
            {
                var source = Items.Cast<ValueWithStateViewModel>().Where(filter);
                foreach (var model in source) model.Set(StateEnum.Unknown);
            }
        }
    }
}

/*
 * Group of named values with state: the indexer looks up a child by title or creates it, and
 * SetToUnknown resets selected children in bulk. Both paths lock the same _sync object, so
 * concurrent lookups for one title yield a single child.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using CommonKit;

namespace ElbeBex.DmRcu
{
    public class GroupValueWithStateViewModel : GroupBoxViewModel
    {
        readonly object _sync=new object();

        public GroupValueWithStateViewModel()
        {
            
        }

        public ValueWithStateViewModel this[string title]
        {
            get { return GetOrCreate(title); }
        }
        ValueWithStateViewModel GetOrCreate(string title)
        {
            lock (_sync)
            {
                // The match is on the exact DisplayName; a child with that title that is not a
                // ValueWithStateViewModel makes the cast throw InvalidCastException.
                var existed = Items.FirstOrDefault(a => a.DisplayName == title);
                if (existed!=null)
                    return (ValueWithStateViewModel)existed;
                var newVal = new ValueWithStateViewModel {DisplayName = title};
                Items.Add(newVal);
                return newVal;
            }
        }

        public void SetToUnknown(Func<ValueWithStateViewModel,bool> filter=null)
        {
            // A null filter selects every child. Set(Unknown) also replaces each child's Value
            // with Unknown's localized name.
            filter = filter ?? (model => true);
            lock (_sync)
            {
                foreach (var itm in Items.Cast<ValueWithStateViewModel>().Where(filter))
                {
                    itm.Set(StateEnum.Unknown);
                }
            }
        }
    }
}

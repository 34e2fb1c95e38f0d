/*
 * Holds named state entries and creates each one on its first lookup by title.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using ElbeBex.View.Properties;

namespace ElbeBex.View
{
    public class StateValueCollectionViewModel : Conductor<StateValueViewModel>.Collection.AllActive
    {
        private const string DefaultValue = "Неизвестно";
        private readonly object _sync = new object();
        private readonly IDictionary<string, StateValueViewModel> _itemsDict = new Dictionary<string, StateValueViewModel>();

        /// <summary>
        /// Lookups through the indexer never return null: an unknown title creates and registers a
        /// new entry.
        /// </summary>
        public StateValueViewModel this[string title] => GetOrCreate(title);

        protected StateValueViewModel GetOrCreate(string title)
        {
            // The lock makes the check and the insert atomic, so concurrent lookups of one title
            // share a single entry; the dictionary and Items stay in step because both adds happen
            // inside it.
            lock (_sync)
            {
                if (_itemsDict.ContainsKey(title))
                {
                    return _itemsDict[title];
                }
                // New entries start in the Unknown state with the default text from resources and
                // the title as display name; titles match by exact, case-sensitive key.
                var tmp = new StateValueViewModel
                          {
                              DisplayName = title,
                              State = ValueStateEnum.Unknown,
                              Value = Resources.StateValueCollectionViewModel_DefaultValue_Default
                          };
                _itemsDict.Add(title, tmp);
                Items.Add(tmp);
                return tmp;
            }
        }
    }
}

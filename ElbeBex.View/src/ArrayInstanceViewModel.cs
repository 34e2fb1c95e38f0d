/*
 * Keeps a list of child editors in step with the length of an array instance, and lets the user
 * grow, shrink, reset or load a stored definition into that array. The broker's parent is the
 * given parent and its children are Items. ValueUpdatedEvent rebuilds the list, and
 * SetToUnknownEvent empties an array that is not fixed-length. Every path that changes the array
 * changes the instance first and then calls UpdateArrayItems, which is the one method that
 * reconciles Items with the instance length.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Caliburn.Micro;
using Tormeno.Net.Desc;
using ElbeBex.Core.Extentions;

namespace ElbeBex.View
{
    public class ArrayInstanceViewModel : SceenWithValidation, IInstanceViewModel, IEventable
    {
        private readonly ArrayInstance _instance;
        private readonly ArrayType _type;
        private string _description;
        private bool _canAddItem;
        private bool _canRemoveItem;
        private int _itemCount;
        private bool _readOnly;
        private bool _isProfilesNotEmpty;
        public BindableCollection<EnumItem> Profiles { get; } = new BindableCollection<EnumItem>();
        /// <summary>
        /// Passed to each child lowered by one; the factory swaps a child's title for its name only
        /// while that value is above zero.
        /// </summary>
        private readonly int _nestingLevel;
        private bool _isHeaderVisible = true;

        public ArrayInstanceViewModel(IEventable parent, string title, string description, ArrayInstance instance, ArrayType type, int nestingLevel)
        {
            Description = description.IsEmpty() ? null : description;
            DisplayName = title;
            _instance = instance;
            _type = type;
            Items = new BindableCollection<IInstanceViewModel>();
            Broker = new DefaultEventBroker(() => parent, () => Items);
            Broker.OnEvent.OfType<ValueUpdatedEvent>()
                .Subscribe(_ =>
                {
                    UpdateArrayItems();
                });
            Broker.OnEvent.OfType<SetToUnknownEvent>()
                .Subscribe(_ =>
                {
                    SetToUnknown();
                });
            _nestingLevel = nestingLevel;
            // CanAddItem is set only here. CanRemoveItem is computed while Items is still empty,
            // so it starts false and is recomputed by the UpdateArrayItems call below.
            CanAddItem = !FixedLength;
            CanRemoveItem = Items.Count > 0 && !FixedLength;
            ItemCount = Items.Count;
            UpdateArrayItems();
            // A non-null result turns the profile list on; each entry keeps its define in Tag and
            // calls SetProfile when chosen.
            var item = InstanceWidgetFactory.GetInstanceDefine(instance);
            if (item != null)
            {
                IsProfilesNotEmpty = true;
                Profiles.AddRange(item.Select(a => new EnumItem(a.Name, a.Title, a.Text, a, SetProfile)));
            }
        }

        /// <summary>
        /// A variable-length array drops to zero items, while a fixed-length one keeps its length
        /// and is only re-synchronised.
        /// </summary>
        private void SetToUnknown()
        {
            if(!_instance.FixedLength)
                _instance.Length = 0;
            UpdateArrayItems();
        }

        public bool FixedLength => _type.FixedLength;
      
        /// <summary>
        /// Adds or removes one editor at a time until the count equals the instance length. With
        /// length 3 and one editor, items 1 and 2 are fetched and wrapped. With length 0 and two
        /// editors, the last editor is removed twice. Dispatcher processing is suspended so no
        /// other queued dispatcher work runs between these changes.
        /// </summary>
        public void UpdateArrayItems()
        {

            Execute.OnUIThread(() =>
            {
                using (System.Windows.Application.Current.Dispatcher.DisableProcessing())
                {
                    while (_instance.Length > Items.Count)
                    {
                        Instance inst = _instance.getItem(Items.Count);
                        AddVisualItem(inst);
                    }
                    while (_instance.Length < Items.Count)
                    {
                        RemoveVisualItem();
                    }
                }
            });

            // These are refreshed from Items after the UI-thread call returns.
            CanRemoveItem = Items.Count > 0 && !FixedLength;
            ItemCount = Items.Count;
        }

        /// <summary>
        /// CanRemoveItem is the Caliburn guard for this action. The length check still keeps a
        /// direct call from taking the length below zero, and the user-change event is published
        /// only after the editors are rebuilt.
        /// </summary>
        public void RemoveItem()
        {
            if (_instance.Length <= 0) return;
            _instance.Length--;
            UpdateArrayItems();
            Broker.Publish(new ValueChangedByUserEvent());
        }

        public void AddItem()
        {
            _instance.Length++;
            UpdateArrayItems();
            Broker.Publish(new ValueChangedByUserEvent());
        }

        /// <summary>
        /// Index Items.Count is the next element; it gets the title the array type gives that
        /// index, no description or unit, the current ReadOnly state and one nesting level less.
        /// </summary>
        private void AddVisualItem(Instance inst)
        {
            var name = "_" + Items.Count + 1;
            string title = ((ArrayType)_instance.Class).getItemsTitle(Items.Count);
            Items.Add(InstanceWidgetFactory.CreateInstancaAdapter(inst, this, name, title, null, null, ReadOnly, (_nestingLevel - 1)));   
        }

        private void RemoveVisualItem()
        {
            if(Items.Count > 0)
                Items.RemoveAt(Items.Count - 1);
        }

        public int ItemCount
        {
            get
            {
                return _itemCount;
            }
            set
            {
                if(value == _itemCount)
                    return;
                _itemCount = value;
                NotifyOfPropertyChange(() => ItemCount);
            }
        }

        public bool CanRemoveItem
        {
            get
            {
                return _canRemoveItem;
            }
            set
            {
                if (value.Equals(_canRemoveItem))
                    return;
                _canRemoveItem = value;
                NotifyOfPropertyChange(() => CanRemoveItem);
            }
        }

        public bool CanAddItem
        {
             get
            {
                return _canAddItem;
            }
            set
            {
                if (value.Equals(_canAddItem))
                    return;
                _canAddItem = value;
                NotifyOfPropertyChange(() => CanAddItem);
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (value == _description)
                    return;
                _description = value;
                NotifyOfPropertyChange(() => Description);
            }
        }

        public BindableCollection<IInstanceViewModel> Items { get; private set; }
        public IEventBroker Broker { get; private set; }
        /// <summary>
        /// Setting this pushes the value to every existing child. Null children, which the factory
        /// returns for void items, are skipped.
        /// </summary>
        public bool ReadOnly {
            get
            {
                return _readOnly;
            }
            set
            {
                if (value.Equals(_readOnly))
                    return;
                _readOnly = value;
                NotifyOfPropertyChange(() => ReadOnly);
                foreach (var inst in Items.Where(a => a != null))
                    inst.ReadOnly = value;
            }
        }
        /// <summary>
        /// ValueUpdatedEvent is published after the rebuild so children refresh from the copied
        /// value; ValueChangedByUserEvent then reports the edit.
        /// </summary>
        public void SetProfile(EnumItem item)
        {
            _instance.copyFrom(((iDefine)item.Tag).Value);
            UpdateArrayItems();
            Broker.Publish(new ValueUpdatedEvent());
            Broker.Publish( new ValueChangedByUserEvent());
        }
        public bool IsProfilesNotEmpty
        {
            get
            {
                return _isProfilesNotEmpty;
            }
            set
            {
                if(value == _isProfilesNotEmpty)
                    return;
                _isProfilesNotEmpty = value;
                NotifyOfPropertyChange(() => IsProfilesNotEmpty);
            }
        }

        public bool IsHeaderVisible
        {
            get
            {
                return _isHeaderVisible;
            }
            set
            {
                if(value == _isHeaderVisible)
                    return;
                _isHeaderVisible = value;
                NotifyOfPropertyChange(() => IsHeaderVisible);
            }
        }
    }
}

/*
 * Edits an integer instance as a choice among the elements of the enum attached to its bitfield
 * item. Items lists those elements, and SelectedItem maps between the integer value and an item by
 * way of each element's value and name. The broker has a parent but no children, and a
 * ValueUpdatedEvent only re-reads the selection.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Caliburn.Micro;
using Tormeno.Net.Desc;
using ElbeBex.Core.Extentions;

namespace ElbeBex.View
{
    public class ComboboxBitfieldInstanceViewModel: SceenWithValidation, IInstanceViewModel, IEventable
    {
        private readonly IntegerInstance _instance;
        private readonly EnumType _type;
        string _description;
        string _units;
        bool _isHeaderVisible;
        public BindableCollection<EnumItem> Profiles { get; } = new BindableCollection<EnumItem>();
        public ComboboxBitfieldInstanceViewModel(IEventable parent, string displayName, string description, IntegerInstance instance, BitfieldTypeItem type, string unit)
        {
            Description = description.IsEmpty() ? null : description;
            DisplayName = displayName;
            _instance = instance;
            _type = type.AssocEnum;
            FillUnits(type, unit);
            // Blank titles fall back to the element name, and empty texts become null.
            Items = new BindableCollection<EnumItem>(_type.Elements.Select(a => new EnumItem(a.Name, a.Title.IsNullOrWhiteSpace() ? a.Name : a.Title, a.Text.IsEmpty() ? null : a.Text)));
            Broker = new DefaultEventBroker(() => parent, null);
            Broker.OnEvent.OfType<ValueUpdatedEvent>()
                   .Subscribe(_ =>
                   {
                       NotifyOfPropertyChange(() => SelectedItem);
                   });
        }
        /// <summary>
        /// Finds the element whose value equals the instance's integer and returns the item with
        /// that element's name. A value that matches no element, such as 7 when the elements are 0,
        /// 1 and 2, gives null.
        /// </summary>
        public EnumItem SelectedItem
        {
            get
            {
                var val = _instance.IntegerValue;
                var type = _type.Elements.FirstOrDefault(a => a.Value == val);
                if(type == null)
                    return null;
                var currentItemName = type.Name;
                return Items.FirstOrDefault(a => a.Name == currentItemName);
            }
            // A null item, an unknown name or the current value leaves the instance untouched and
            // publishes nothing. Only a real change writes IntegerValue and sends
            // ValueChangedByUserEvent.
            set
            {
                if(value == null)
                    return;
                var type = _type.Elements.FirstOrDefault(a => a.Name == value.Name);
                if(type == null)
                    return;
                if(_instance.IntegerValue == type.Value)
                    return;
                _instance.IntegerValue = type.Value;
                NotifyOfPropertyChange(() => SelectedItem);
                Broker.Publish(new ValueChangedByUserEvent());
            }
        }
        public BindableCollection<EnumItem> Items { get; set; }
        public string Units
        {
            get
            {
                return _units;
            }
            set
            {
                if(value == _units)
                    return;
                _units = value;
                NotifyOfPropertyChange(() => Units);
            }
        }
        public string Description
        {
            get
            {
                return this._description;
            }
            set
            {
                if(value == this._description)
                    return;
                this._description = value;
                this.NotifyOfPropertyChange(() => this.Description);
            }
        }
        public IEventBroker Broker { get; }
        bool _readOnly;
        /// <summary>
        /// Only stored and announced here; nothing in this model refuses an edit when it is true.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return _readOnly;
            }
            set
            {
                if(value == _readOnly)
                    return;
                _readOnly = value;
                NotifyOfPropertyChange(() => ReadOnly);
            }
        }
        public void SetProfile(EnumItem item)
        {
        }

        public bool IsProfilesNotEmpty { get; set; }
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
        /// <summary>
        /// An explicit unit wins over the type's units. The chosen unit is wrapped with a leading
        /// space, so "ms" becomes " [ms]". When both are blank, Units is null.
        /// </summary>
        private void FillUnits(iType type, string unit)
        {
            Units = unit.IsNullOrWhiteSpace() ? type.Units.IsNullOrWhiteSpace() ? null : $" [{type.Units}]" : $" [{unit}]";
        }
    }
}

/*
 * Presents one enum-valued instance as a combo box. The constructor turns the type's elements into
 * Items. SelectedItem reads and writes the instance's EnumName directly, matching items by Name,
 * so no selection is cached in the view model. Events on the broker keep the view in step:
 * ValueUpdatedEvent re-raises SelectedItem, SetToUnknownEvent resets the instance, and a user
 * choice publishes ValueChangedByUserEvent.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Caliburn.Micro;
using Tormeno.Net.Desc;
using JetBrains.Annotations;
using ElbeBex.Core.Extentions;

namespace ElbeBex.View
{
    public class ComboboxInstanceViewModel : SceenWithValidation, IInstanceViewModel
    {
        #region Public Fields

        public BindableCollection<EnumItem> Profiles { get; } = new BindableCollection<EnumItem>();

        #endregion

        #region Constructors

        public ComboboxInstanceViewModel(IEventable parent, string displayName, string description,
            EnumInstance instance, EnumType type, string unit)
        {
            Description = description.IsEmpty() ? null : description;
            DisplayName = displayName;
            // An explicit unit wins over the type's units, and either one is wrapped as " [x]".
            // Unit "V" gives " [V]"; a blank unit with type units "mV" gives " [mV]"; both blank
            // gives null.
            Units = unit.IsNullOrWhiteSpace()
                ? type.Units.IsNullOrWhiteSpace() ? null : $" [{type.Units}]"
                : $" [{unit}]";
            _instance = instance;
            _type = type;

            // Each element becomes an item keyed by Name. A blank Title falls back to Name for
            // display, and Text that IsEmpty reports as empty becomes null. Name is the field
            // later compared against EnumName.
            Items = new BindableCollection<EnumItem>(_type.Elements.Select(
                a => new EnumItem(a.Name, a.Title.IsNullOrWhiteSpace() ? a.Name : a.Title,
                    a.Text.IsEmpty() ? null : a.Text)));

            Broker = new DefaultEventBroker(() => parent);
            // Raising the change only makes the view re-read the getter, which looks up the
            // instance's current EnumName.
            Broker.OnEvent.OfType<ValueUpdatedEvent>().Subscribe(_ => { NotifyOfPropertyChange(() => SelectedItem); });

            Broker.OnEvent.OfType<SetToUnknownEvent>().Subscribe(_ =>
            {
                SetToUnknown();
            });
        }

        /// <summary>
        /// Resets the instance to its type default directly because the setter ignores null, then
        /// raises the change so the view stops showing the old item.
        /// </summary>
        private void SetToUnknown()
        {
            _instance.resetToDefault();
            NotifyOfPropertyChange(() => SelectedItem);
        }

        #endregion

        #region Public Properties

        public string Units
        {
            get { return _units; }
            set
            {
                if (value == _units) return;
                _units = value;
                NotifyOfPropertyChange(() => Units);
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                if (value == _description) return;
                _description = value;
                NotifyOfPropertyChange(() => Description);
            }
        }

        public BindableCollection<EnumItem> Items { get; private set; }

        public EnumItem SelectedItem
        {
            // Returns null when EnumName matches no item, for example an unlisted value.
            get { return Items.FirstOrDefault(a => a.Name == _instance.EnumName); }
            set
            {
                // A null selection and a re-selection of the current name are both ignored. The
                // instance is written and ValueChangedByUserEvent is published only when the name
                // really changes.
                if (value == null) return;
                if (_instance.EnumName == value.Name) return;
                NotifyOfPropertyChange(() => SelectedItem);
                _instance.EnumName = value.Name;
                Broker.Publish(new ValueChangedByUserEvent());
            }
        }

        public IEventBroker Broker { get; private set; }

        public bool ReadOnly
        {
            get { return _readOnly; }
            set
            {
                if (value.Equals(_readOnly)) return;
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
            get { return _isHeaderVisible; }
            set
            {
                if (value == _isHeaderVisible) return;
                _isHeaderVisible = value;
                NotifyOfPropertyChange(() => IsHeaderVisible);
            }
        }
        #endregion

        #region Fields

        /// <summary>
        /// Holds the live value; SelectedItem has no backing field and goes through this instance
        /// on each access.
        /// </summary>
        [NotNull] private readonly EnumInstance _instance;
        [NotNull] private readonly EnumType _type;
        private string _description;
        private bool _readOnly;
        private string _units;
        private bool _isHeaderVisible;
        #endregion
    }
}

/*
 * Groups the members of a struct or bitfield instance into a list of child view models shown under
 * one header. The item-building constructors chain to the three-argument one, then walk the type's
 * items by index, pairing type item i with instance item i. For each pair they ask
 * InstanceWidgetFactory for a child view model one nesting level lower. ReadOnly is pushed down to
 * every non-null child. For struct instances, any defines returned by the factory become Profiles;
 * choosing one copies the define's value into the instance.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Tormeno.Net.Desc;
using JetBrains.Annotations;
using ElbeBex.Core.Extentions;

namespace ElbeBex.View
{
    public class StructInstanceViewModel : SceenWithValidation, IInstanceViewModel
    {
        #region Public Fields

        public BindableCollection<EnumItem> Profiles { get; } =
            new BindableCollection<EnumItem>();

        #endregion

        #region Constructors

        public StructInstanceViewModel(IEventable parent, string title, string description)
        {
            Items = new BindableCollection<IInstanceViewModel>();
            // The broker is handed the child list as well as the parent, unlike the leaf view
            // models, which pass only the parent.
            Broker = new DefaultEventBroker(() => parent, () => Items);
            Description = description.IsEmpty() ? null : description;
            DisplayName = title;
        }

        public StructInstanceViewModel(IEventable parent, string title, string description,
            [NotNull] BitfieldInstance instance, [NotNull] BitfieldType type, [NotNull] string unit,
            int nestingLevel) : this(parent, title, description)
        {
            _nestingLevel = nestingLevel;
            _instance = instance;
            FillUnits(type, unit);

            // Each type item is cast to BitfieldTypeItem, so an item of another kind throws
            // InvalidCastException. instance.getItem(i) must have an entry for every index below
            // ItemsCount.
            for (var i = 0; i < type.ItemsCount; i++)
            {
                var ti = (BitfieldTypeItem) type.getItem(i);
                var ins = instance.getItem(i);
                AddVisualItem(ins, ti.Name, ti.Title, ti.Text, ti.Units);
            }
        }

        private void FillUnits(iType type, string unit)
        {
            Units = unit.IsNullOrWhiteSpace()
                ? type.Units.IsNullOrWhiteSpace() ? null : $" [{type.Units}]"
                : $" [{unit}]";
        }

        public StructInstanceViewModel(IEventable parent, string title, string description, [NotNull] Instance instance,
            [NotNull] StructType type, [NotNull] string unit, int nestingLevel)
            : this(parent, title, description)
        {
            _nestingLevel = nestingLevel;
            _instance = instance;
            FillUnits(type, unit);

            for (var i = 0; i < type.ItemsCount; i++)
            {
                var ti = (StructTypeItem) type.getItem(i);
                var ins = instance.getItem(i);
                AddVisualItem(ins, ti.Name, ti.Title, ti.Text, ti.Units);
            }

            // Profiles are turned on whenever the factory returns a non-null set, even an empty
            // one. Each item keeps its define as Tag and SetProfile as its callback.
            var profiles = InstanceWidgetFactory.GetInstanceDefine(instance);
            if (null != profiles)
            {
                IsProfilesNotEmpty = true;
                Profiles.AddRange(profiles.Select(
                    a => new EnumItem(a.Name, a.Title, a.Text.IsEmpty() ? null : a.Text, a, SetProfile)));
            }
        }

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

        public override string DisplayName
        {
            get { return base.DisplayName; }
            set
            {
                base.DisplayName = value;
                // The header follows the title: a blank or null title hides it.
                IsHeaderVisible = !string.IsNullOrWhiteSpace(DisplayName);
            }
        }

        private void AddVisualItem(Instance inst, string name, string title, string text, string unit)
        {
            // Children get one level less than this node, so nestingLevel 2 builds children at 1.
            // During construction ReadOnly is still false, so children start editable until the
            // ReadOnly setter pushes a value down.
            var vm = InstanceWidgetFactory.CreateInstancaAdapter(inst, this, name, title, text, unit, this.ReadOnly, _nestingLevel - 1);
            if (vm != null) vm.ReadOnly = ReadOnly;
            // A null result is still added, which is why the ReadOnly loop filters out nulls.
            Items.Add(vm);
        }

        public string Description
        {
            get { return _description; }
            set
            {
                if (value == _description) return;
                _description = value;
                // Visibility is recomputed on every real change, so a blank description hides its
                // row.
                DescriptionIsVisible = !_description.IsNullOrWhiteSpace();
                NotifyOfPropertyChange(() => Description);
            }
        }

        public bool DescriptionIsVisible
        {
            get { return _descriptionIsVisible; }
            set
            {
                if (value == _descriptionIsVisible) return;
                _descriptionIsVisible = value;
                NotifyOfPropertyChange(() => DescriptionIsVisible);
            }
        }

        public bool IsHeaderVisible
        {
            get { return _isHeaderVisible; }
            set
            {
                if (value.Equals(_isHeaderVisible)) return;
                _isHeaderVisible = value;
                NotifyOfPropertyChange(() => IsHeaderVisible);
            }
        }

        public bool IsProfilesNotEmpty
        {
            get { return _isProfilesNotEmpty; }
            set
            {
                if (value.Equals(_isProfilesNotEmpty)) return;
                _isProfilesNotEmpty = value;
                NotifyOfPropertyChange(() => IsProfilesNotEmpty);
            }
        }

        public void SetProfile(EnumItem item)
        {
            // Tag must hold an iDefine, as the struct constructor stores it. ValueUpdatedEvent is
            // the event the child view models answer by re-reading their instances, and
            // ValueChangedByUserEvent follows it.
            _instance.copyFrom(((iDefine) item.Tag).Value);
            Broker.Publish(new ValueUpdatedEvent());
            Broker.Publish(new ValueChangedByUserEvent());
        }

        #endregion

        #region Properties

        public BindableCollection<IInstanceViewModel> Items { get; private set; }
        public IEventBroker Broker { get; private set; }

        public bool ReadOnly
        {
            get { return _readOnly; }
            set
            {
                if (value.Equals(_readOnly)) return;
                _readOnly = value;
                NotifyOfPropertyChange(() => ReadOnly);
                // Only reached on a real change. Children are updated after this node's own
                // notification, and null entries are skipped.
                foreach (var iInstanceViewModel in Items.Where(a => a != null))
                {
                    iInstanceViewModel.ReadOnly = value;
                }
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Null when built with the three-argument constructor, which sets no instance; SetProfile
        /// copies into it.
        /// </summary>
        private readonly Instance _instance;
        private string _description;
        private bool _isProfilesNotEmpty;
        private bool _isHeaderVisible;
        private bool _readOnly;
        private string _units;
        /// <summary>
        /// Zero unless set by an item-building constructor; AddVisualItem passes it on minus one.
        /// </summary>
        private readonly int _nestingLevel;
        private bool _descriptionIsVisible;

        #endregion
    }
}

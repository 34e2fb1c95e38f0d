/*
 * Shows a generator's state as a group of read-only controls: a beacon-type text row, a power
 * indicator and, under them, one panel specific to the device type. Update takes each
 * GeneratorPack and refreshes the two fixed rows. It then either refreshes the current panel or
 * replaces it, depending on whether the type matches the last packet, which is kept in _type.
 * SetDefaultSettings puts everything back to the Unknown state with no panel. The Loc, Glide, Vor
 * and Markers panels each take the pack's Mode cast to their own mode class.
 */
namespace ElbeBex.Mds.Wizard
{
    using Caliburn.Micro;
    using Net.Services;
    using Net.Services.Gspn1.Cuba;

    public class GeneratorViewerViewModel :
        ControlsGroupViewModel,
        IUpdatable<GeneratorPack>
    {
        /// <summary>
        /// Device type of the last packet that Update handled; when a packet's type differs from
        /// it, Update drops the panel and builds a new one instead of refreshing it.
        /// </summary>
        private CurrDevTypeEnum _type;
        /// <summary>
        /// Type-specific panel currently in Items, or null when the type is Unknown or unmatched,
        /// or when no panel has been built yet.
        /// </summary>
        private ControlsGroupViewModel _beaconParam;
        private readonly ValueWithStateViewModel<GeneratorPack> _powerIndicator;
        private readonly TextBoxViewModel<GeneratorPack> _beaconType;

        public GeneratorViewerViewModel()
        {
            DisplayName = "Генератор";

            _beaconType =
                new TextBoxViewModel<GeneratorPack>(_ => "Тип маяка", a => BeaconTypeHalper.GetDisplayName(a.Type))
                { IsReadOnly = true };

            _powerIndicator = new ValueWithStateViewModel<GeneratorPack>(_ => "Излучение", a => a.Power)
            { DisplayName = "Излучение" };

            // Runs before the two rows are activated, so they already hold the Unknown and
            // power-off values when they are first shown.
            SetDefaultSettings();
            ActivateItem(_beaconType);
            ActivateItem(_powerIndicator);
        }

        public void SetDefaultSettings()
        {
            _type = CurrDevTypeEnum.Unknown;

            _beaconType.Update(new GeneratorPack(CurrDevTypeEnum.Unknown, null, false));

            if (_beaconParam != null)
            {
                Items.Remove(_beaconParam);
            }

            _beaconParam = null;
            _powerIndicator.Set(false);
        }

        /// <summary>
        /// Maps the device type to its panel and casts pack.Mode to the matching mode class;
        /// Unknown and any unlisted type give null, so callers must check the result before using
        /// it.
        /// </summary>
        private ControlsGroupViewModel CreateParam(GeneratorPack pack)
        {
            switch (pack.Type)
            {
                case CurrDevTypeEnum.Unknown:
                    return null;
                case CurrDevTypeEnum.Loc:
                    return new LocBeaconViewerViewModel((LocMode)pack.Mode);
                case CurrDevTypeEnum.Glide:
                    return new GlideBeaconViewerViewModel((GlideMode)pack.Mode);
                case CurrDevTypeEnum.Vor:
                    return new VorBeaconViewerViewModel((VorMode)pack.Mode);
                case CurrDevTypeEnum.Markers:
                    return new MarkerBeaconViewerViewModel((MarkerMode)pack.Mode);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Update calls this only when the type matches the previous packet. With no panel yet it
        /// builds one; a panel of the right class gets the new mode in place, and a panel of
        /// another class is removed and a new one is activated.
        /// </summary>
        private void UpdateParam(GeneratorPack pack)
        {
            if (_beaconParam == null)
            {
                _beaconParam = CreateParam(pack);

                if (_beaconParam != null)
                {
                    ActivateItem(_beaconParam);
                }

                return;
            }

            switch (pack.Type)
            {
                // Unknown type: the panel is removed, leaving only the type and power rows.
                case CurrDevTypeEnum.Unknown:
                    if (_beaconParam != null)
                    {
                        Items.Remove(_beaconParam);
                    }

                    _beaconParam = null;
                    return;

                #region LOC

                case CurrDevTypeEnum.Loc:

                    if (_beaconParam is LocBeaconViewerViewModel)
                    {
                        (_beaconParam as LocBeaconViewerViewModel).Update((LocMode)pack.Mode);
                    }
                    else
                    {
                        Items.Remove(_beaconParam);
                        ActivateItem(CreateParam(pack));
                    }

                    break;

                #endregion

                #region GLISSADE

                case CurrDevTypeEnum.Glide:

                    if (_beaconParam is GlideBeaconViewerViewModel)
                    {
                        (_beaconParam as GlideBeaconViewerViewModel).Update((GlideMode)pack.Mode);
                    }
                    else
                    {
                        Items.Remove(_beaconParam);
                        ActivateItem(CreateParam(pack));
                    }

                    break;

                #endregion

                #region VOR

                case CurrDevTypeEnum.Vor:

                    if (_beaconParam is VorBeaconViewerViewModel)
                    {
                        (_beaconParam as VorBeaconViewerViewModel).Update((VorMode)pack.Mode);
                    }
                    else
                    {
                        Items.Remove(_beaconParam);
                        ActivateItem(CreateParam(pack));
                    }

                    break;

                #endregion

                #region MARKERS

                case CurrDevTypeEnum.Markers:

                    if (_beaconParam is MarkerBeaconViewerViewModel)
                    {
                        (_beaconParam as MarkerBeaconViewerViewModel).Update((MarkerMode)pack.Mode);
                    }
                    else
                    {
                        Items.Remove(_beaconParam);
                        ActivateItem(CreateParam(pack));
                    }

                    break;

                    #endregion

                default:
                    if (_beaconParam != null)
                    {
                        Items.Remove(_beaconParam);
                    }

                    _beaconParam = null;
                    return;
            }
        }

        public void Update(GeneratorPack value)
        {
            _beaconType.Update(value);
            _powerIndicator.Update(value);

            // Example: after a Loc packet, a second Loc packet goes to UpdateParam and the Loc
            // panel gets its new LocMode; a later Glide packet sets _type to Glide, removes the
            // Loc panel and builds a GlideBeaconViewerViewModel from (GlideMode)value.Mode.
            if (_type == value.Type)
            {
                UpdateParam(value);
            }
            else
            {
                _type = value.Type;

                // The old panel leaves Items before the new one is created, so only the new one
                // stays.
                if (_beaconParam != null)
                {
                    Items.Remove(_beaconParam);
                }

                _beaconParam = CreateParam(value);
                ActivateItem(_beaconParam);
            }
        }

        public void WriteChanges(GeneratorPack value)
        {
        }
    }
}

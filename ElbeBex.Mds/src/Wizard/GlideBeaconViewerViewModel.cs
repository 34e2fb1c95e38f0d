/*
 * Builds a read-only panel of glide-path settings from a GlideMode, with rows for power,
 * frequency, Fop, Cam90, Cam150, Ddm, Sdm, phase and direction. Each row pairs a title selector,
 * read from the field's proxy type, with a value selector. GeneratorViewerViewModel creates this
 * panel and later passes new GlideMode values to its Update.
 */
namespace ElbeBex.Mds.Wizard
{
    using System;
    using Net.Services.Gspn1.Cuba;
    using Caliburn.Micro;
    using System.Globalization;
    using System.Linq;

    public class GlideBeaconViewerViewModel : ControlsGroupViewModel<GlideMode>
    {
        public GlideBeaconViewerViewModel(GlideMode mode)
        {
            DisplayName = string.Empty;

            ActivateItem(new TextBoxViewModel<GlideMode>(a => a.Baseparam.PowerItemProxyType().Title,
                a => ToString(a.Baseparam.Power))
            { IsReadOnly = true });

            // Frequency goes through its own ToString and not through the two-decimal helper that
            // the other numeric rows use.
            ActivateItem(new TextBoxViewModel<GlideMode>(a => a.Baseparam.FreqItemProxyType().Title,
                a => a.Baseparam.Freq.ToString())
            { IsReadOnly = true });

            ActivateItem(new TextBoxViewModel<GlideMode>(a => a.FopItemProxyType().Title, a => ToString(a.Fop))
            { IsReadOnly = true });

            ActivateItem(new TextBoxViewModel<GlideMode>(a => a.Cam90ItemProxyType().Title, a => ToString(a.Cam90))
            { IsReadOnly = true });

            ActivateItem(new TextBoxViewModel<GlideMode>(a => a.Cam150ItemProxyType().Title, a => ToString(a.Cam150))
            { IsReadOnly = true });

            ActivateItem(new TextBoxViewModel<GlideMode>(a => a.DdmItemProxyType().Title, a => ToString(a.Ddm))
            { IsReadOnly = true });

            ActivateItem(new TextBoxViewModel<GlideMode>(a => a.SdmItemProxyType().Title, a => ToString(a.Sdm))
            { IsReadOnly = true });

            ActivateItem(new TextBoxViewModel<GlideMode>(a => a.PhaseItemProxyType().Title, a => ToString(a.Phase))
            { IsReadOnly = true });

            // Direction names are read once from the mode given at construction; a Direction value
            // missing from this map shows the text of the first entry.
            var dirItems = InstanceAdapter.GetEnumKeyValue(mode.DirectionGetInstance());

            ActivateItem(new TextBoxViewModel<GlideMode>(a => a.DirectionItemProxyType().Title,
                a =>
                {
                    string value;

                    if (!dirItems.TryGetValue((int)a.Direction, out value))
                    {
                        return dirItems.FirstOrDefault().Value;
                    }

                    return value;
                })
            { IsReadOnly = true });

            Update(mode);
        }

        /// <summary>
        /// Rounds to two decimals and formats with the invariant culture, so the separator is
        /// always a dot: 3.14159 gives "3.14" and 2.5 stays "2.5".
        /// </summary>
        private static string ToString(double value)
        {
            return Math.Round(value, 2).ToString(CultureInfo.InvariantCulture);
        }
    }
}

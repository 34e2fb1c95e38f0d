/*
 * Edits a word of type ArincWord027 through one text box that shows Azimuth as an integer string
 * and writes parsed input back through SetAzimut; every edit then calls UpdateWordFields to
 * refresh the fields.
 */
namespace ElbeBex.Mds.VOR.SendWords
{
    using System;
    using System.Collections.Generic;

    using Caliburn.Micro;

    using global::Tormeno.Net.Desc;

    using Net.Services.ASCD;
    using Net.Services.Mds;

    public class Word027ViewModel : WordBaseViewModel<BArincWord027>
    {
        public Word027ViewModel(IMds driver, iDeviceLibrary lib, bool isEmptyDisplayName = false)
            : base(new ArincWord027(lib), driver, lib)
        {
            // When isEmptyDisplayName is true the title becomes null instead of the base name with
            // the suffix appended.
            DisplayName = isEmptyDisplayName ? null : DisplayName + ". Азимут заданный №2 (ДДК)";
        }

        protected override IEnumerable<IScreen> GetWordFields()
        {
            var azimut = new TextBoxViewModel<IArincWord<BArincWord027>>(_ => "Азимут, °", a => ((ArincWord027)a).Azimuth.ToString(), SetAzimut);

            azimut.OnChanged.Subscribe(_ => UpdateWordFields());

            return new[] { azimut };
        }

        private void SetAzimut(string degr, IArincWord<BArincWord027> arincWord027)
        {
            long response;
            // Input that GetLongValue rejects leaves Azimuth unchanged; an accepted value is
            // narrowed to int before it is stored.
            if (!GetLongValue(degr, out response)) return;
            ((ArincWord027)arincWord027).Azimuth = (int)response;
        }
    }
}

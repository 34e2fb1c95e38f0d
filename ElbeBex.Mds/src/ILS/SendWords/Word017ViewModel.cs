/*
 * Edit panel for outgoing word 017, the set course. It has a single text box that shows the
 * azimuth in degrees and writes parsed input back into the word.
 */
using Caliburn.Micro;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using Net.Services.Mds;
using ElbeBex.Mds.VOR.SendWords;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reactive.Linq;

namespace ElbeBex.Mds.ILS.SendWords
{
    public class Word017ViewModel : WordBaseViewModel<BArincWord017>
    {
        public Word017ViewModel(IMds driver, iDeviceLibrary lib, bool isEmptyDisplayName = false)
            : base(new ArincWord017(lib), driver, lib)
        {
            // When isEmptyDisplayName is set the title is cleared; otherwise the course label is
            // appended to the base title.
            DisplayName = isEmptyDisplayName ? null : DisplayName + ". Курс заданный (ДДК)";
        }

        protected override IEnumerable<IScreen> GetWordFields()
        {
            var direction = new TextBoxViewModel<IArincWord<BArincWord017>>(_ => "Курс, °",
               a => ((ArincWord017)a).Azimuth.ToString("F1", CultureInfo.InvariantCulture), SetAzimut);
            // Every edit refreshes the word fields, so the rest of the panel shows the updated
            // word.
            direction.OnChanged.Subscribe(_ => { UpdateWordFields(); });

            var res = new[]{
                direction
            };
            return res;
        }

        private void SetAzimut(string degr, IArincWord<BArincWord017> arincWord017)
        {
            // Text that GetDoubleValue rejects leaves the azimuth already stored in the word
            // unchanged.
            if (!GetDoubleValue(degr, out double azimut))
                return;
            ((ArincWord017)arincWord017).Azimuth = azimut;
        }
    }
}

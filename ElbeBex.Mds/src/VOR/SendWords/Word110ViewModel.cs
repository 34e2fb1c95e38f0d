/*
 * Edits a word of type ArincWord110 through one text box whose label is the Title of the word's
 * binary angle proxy type followed by a degree sign. The box shows Azimuth as a two-decimal string
 * and writes parsed doubles back, and each change calls UpdateWordFields.
 */
namespace ElbeBex.Mds.VOR.SendWords
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    using Caliburn.Micro;

    using global::Tormeno.Net.Desc;

    using Net.Services.ASCD;
    using Net.Services.Mds;

    public class Word110ViewModel : WordBaseViewModel<BArincWord110>
    {
        public Word110ViewModel(IMds driver, iDeviceLibrary lib, bool isEmptyDisplayName = false)
            : base(new ArincWord110(lib), driver, lib)
        {
            DisplayName = isEmptyDisplayName ? null : DisplayName + ". Азимут заданный №2 (ДК)";
        }

        protected override IEnumerable<IScreen> GetWordFields()
        {
            var azimut =
                new TextBoxViewModel<IArincWord<BArincWord110>>(
                    a => $"{((iEntity)a.Word.BinaryAngleItemProxyType()).Title}, °",
                    a => Math.Round(((ArincWord110)a).Azimuth, 2).ToString("F2", CultureInfo.InvariantCulture),
                    (val, a) =>
                        {
                            double response;
                            // Text that GetDoubleValue rejects leaves Azimuth unchanged.
                            if (!GetDoubleValue(val, out response)) return;
                            ((ArincWord110)a).Azimuth = response;
                        });

            azimut.OnChanged.Subscribe(_ => UpdateWordFields());

            return new[] { azimut };
        }
    }
}

/*
 * Edits the course value of an outgoing ILS word 105. It builds on the send-word base from the VOR
 * namespace, which receives a new ArincWord105 made from the device library, plus the driver and
 * the library. Its single editable field shows the angle magnitude with a sign and writes edited
 * text back into the word's magnitude and sign bits.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using Net.Services.Mds;
using ElbeBex.Mds.VOR.SendWords;

namespace ElbeBex.Mds.ILS.SendWords
{
    public class Word105ViewModel : WordBaseViewModel<BArincWord105>
    {
        /// <summary>
        /// The suffix is appended to the DisplayName left by the base constructor, unless
        /// isEmptyDisplayName makes it null.
        /// </summary>
        public Word105ViewModel(IMds driver, iDeviceLibrary lib, bool isEmptyDisplayName = false)
            : base(new ArincWord105(lib), driver, lib)
        {
            DisplayName = isEmptyDisplayName
                              ? null
                              : DisplayName + ". Курс заданный (ДК)";
        }

        protected override IEnumerable<IScreen> GetWordFields()
        {
            // A minus is shown only for a non-zero negative angle, so magnitude 30 with a negative
            // sign gives "-30", while 0 with a negative sign gives "0".
            var angle = new TextBoxViewModel<IArincWord<BArincWord105>>(
                _ => "Курс, °",
                a => (a.Word.BinaryAngle != 0 && a.Word.Sign == ESignEnum.SignNegative ? @"-" : "") +
                     a.Word.BinaryAngle.ToString(),
                SetAzimut);
            // Each change of this field triggers UpdateWordFields.
            angle.OnChanged.Subscribe(_ => UpdateWordFields());

            return new[] { angle };
        }

        /// <summary>
        /// Receives the edited text and the word. Text that GetDoubleValue cannot parse leaves the
        /// word unchanged.
        /// </summary>
        private void SetAzimut(string degr, IArincWord<BArincWord105> arincWord105)
        {
            double azimut;
            if (!GetDoubleValue(degr, out azimut))
            {
                return;
            }
            // The value is rounded, then its magnitude is stored and its sign is set separately:
            // "-12.6" gives magnitude 13 with a negative sign. "-0.4" gives magnitude 0 with a
            // negative sign, which is displayed as "0".
            arincWord105.Word.BinaryAngle = (long)Math.Abs(Math.Round(azimut));
            arincWord105.Word.Sign = azimut >= 0 ? ESignEnum.SignPositive : ESignEnum.SignNegative;
        }
     
    }
}

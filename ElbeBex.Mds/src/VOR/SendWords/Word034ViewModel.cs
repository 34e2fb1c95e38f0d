/*
 * Edits a word of type ArincWord034 with two controls: a frequency text box with up and down
 * buttons, and a combo box for the Ssm field. Text edits and combo selections call
 * UpdateWordFields so that the controls reread the word.
 */
namespace ElbeBex.Mds.VOR.SendWords
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using Caliburn.Micro;

    using global::Tormeno.Net.Desc;

    using Net.Services.ASCD;
    using Net.Services.Mds;

    public class Word034ViewModel : WordBaseViewModel<BArincWord034>
    {
        public Word034ViewModel(IMds driver, iDeviceLibrary lib, bool isEmptyDisplayName = false)
            : base(new ArincWord034(lib), driver, lib)
        {
            DisplayName = isEmptyDisplayName ? null : DisplayName + ". Частота настройки";
        }

        protected override IEnumerable<IScreen> GetWordFields()
        {
            var ret = new List<IScreen>();

            // Frequency is shown with two decimals in invariant culture, so 108.1 shows as
            // "108.10" whatever the system's separator; text that GetDoubleValue rejects is
            // ignored.
            var freq = new TextBoxWithUpDownViewModel<IArincWord<BArincWord034>>(_ => "Частота, МГц", a => ((ArincWord034)a).Frequence.ToString("F2", CultureInfo.InvariantCulture), (str, word) =>
            {
                double response;
                if (GetDoubleValue(str, out response)) ((ArincWord034)word).Frequence = response;
            });

            freq.OnChanged.Subscribe(_ => UpdateWordFields());
            // The buttons step the view model's own Word, not the word passed to the callbacks,
            // and don't call UpdateWordFields themselves.
            freq.OnUpClick.Subscribe(_ => ((ArincWord034)Word).IncrementFrequency());
            freq.OnDownClick.Subscribe(_ => ((ArincWord034)Word).DecrementFrequency());

            ret.Add(freq);

            // Only keys 0 and 2 of the Ssm bitfield become choices: key 0 gets the label "Работа",
            // key 2 gets "Контроль", and each key is kept in Tag.
            var a1 = from a in InstanceAdapter.GetBitfieldKeyValue(Word.Word.SsmGetInstance())
                     where a.Key == 0 ||
                           a.Key == 2
                     select
                         new ComboBoxItemViewModel
                             { DisplayName = a.Key == 0 ? "Работа" : "Контроль", Tag = a.Key };

            // The combo reads Ssm as an int and writes the chosen int back cast to ESsmBCDEnum.
            var ssm = new ComboBoxViewModel<IArincWord<BArincWord034>>(_ => "МЗС", a => (int)a.Word.Ssm, (s, a) => a.Word.Ssm = (ESsmBCDEnum)s);

            ssm.Items.AddRange(a1);

            ssm.OnSelected.Subscribe(_ => UpdateWordFields());

            ret.Add(ssm);

            return ret;
        }
    }
}

/*
 * Shows received ILS word 105 as a group of read-only fields. The constructor tells the shared
 * base how to pick this word out of a group update package. GetWordFields adds a source ID field
 * and a course field ahead of the base's shared fields. Update sets a course summary before the
 * base refreshes the fields and the presence flag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Caliburn.Micro;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using Net.Services.Mds;

namespace ElbeBex.Mds.ILS.ReceivWords
{
    /// <summary>
    /// The package getter sets ValueStatistics to null, so this word's fields never read it.
    /// isEmptyDisplayName makes the title null.
    /// </summary>
    public class Word105ViewModel : WordBaseViewModel<SArincWord105>
    {
        /// <summary>Initializes a new instance of the <see cref="Word105ViewModel" /> class.</summary>
        public Word105ViewModel(Func<IlsPackage, PackageForGroupUpdateIls> channelGetter = null,
                                bool isEmptyDisplayName = false)
            : base(a => isEmptyDisplayName
                            ? null
                            : ((iEntity)a.Words.Word105ItemProxyType()).Title + ". Курс заданный (ДК)",
                   a => new PackageForWordUpdate<SArincWord105>
            {
                Word = a.Words.Word105,
                ValueStatistics = null,
                IntervalStatistics = a.IntervalStatistics.Word105,
                TransferStatistic = a.TransferStatistic.Word105
            }, channelGetter)
        {
        }

        /// <summary>
        /// This is called from the base constructor, before this class's constructor body runs.
        /// </summary>
        protected override IEnumerable<IScreen> GetWordFields()
        {
            // Angle is rounded to two places, using Math.Round's default to-even midpoint rule,
            // and then printed with a dot. For example, 45.678 becomes "45.68" and 0.125 becomes
            // "0.12".
            return new List<IScreen>
                   {
                       new TextBoxViewModel<PackageForWordUpdate<SArincWord105>>(a => ((iEntity)a.Word.Word.SourceIDItemProxyType()).Title,
                                                                                 a => a.Word.Word.SourceIDGetInstance().
                                                                                        GetBitfieldStringValue()),
                       new TextBoxViewModel<PackageForWordUpdate<SArincWord105>>(_ => "Курс, °",
                                                                                 a => Math.Round(new ArincWord105(a.Word.Word).
                                                                                            Angle, 2).
                                                                                        ToString("F2",
                                                                                                 CultureInfo.InvariantCulture))
                   };
        }

        /// <summary>Обновляет данные</summary>
        public override void Update(PackageForGroupUpdateIls pack)
        {
            var word = new ArincWord105(Getter(pack).Word.Word);
            // The summary uses the same rounding as the field, e.g. an angle of 12.345 gives
            // "Курс: 12.34°" or "12.35°" depending on its binary value.
            BasicData = $"Курс: {Math.Round(word.Angle, 2):F2}°";
            // The base sets IsExist and refreshes all fields from the same package.
            base.Update(pack);
        }
    }
}

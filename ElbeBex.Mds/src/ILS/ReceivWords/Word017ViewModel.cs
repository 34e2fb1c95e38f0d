/*
 * Shows received ILS word 017 as a group of read-only fields. The constructor tells the shared
 * base how to take this word's data out of a group update package. GetWordFields supplies the
 * word's two decoded fields, which come before the base's timing and count fields. Update
 * refreshes a one-line summary and then lets the base refresh the presence flag and the fields.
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
    /// The title is null when isEmptyDisplayName is set; otherwise it is the item's entity title
    /// plus a fixed suffix. The package getter leaves ValueStatistics null, so no field of this
    /// word may read it. A null channelGetter is replaced in the base by one that returns null.
    /// </summary>
    public class Word017ViewModel : WordBaseViewModel<SArincWord017>
    {
        /// <summary>Initializes a new instance of the <see cref="Word017ViewModel" /> class.</summary>
        public Word017ViewModel(Func<IlsPackage, PackageForGroupUpdateIls> channelGetter = null,
                                bool isEmptyDisplayName = false)
            : base(a => isEmptyDisplayName
                            ? null
                            : ((iEntity)a.Words.Word017ItemProxyType()).Title + ". Курс заданный (ДДК)",
                   a => new PackageForWordUpdate<SArincWord017>
            {
                Word = a.Words.Word017,
                ValueStatistics = null,
                IntervalStatistics = a.IntervalStatistics.Word017,
                TransferStatistic = a.TransferStatistic.Word017
            }, channelGetter)
        {
        }

        /// <summary>
        /// The base constructor calls this method before this class's constructor body runs, so it
        /// must not depend on state set there.
        /// </summary>
        protected override IEnumerable<IScreen> GetWordFields()
        {
            // The second field decodes the raw word through ArincWord017 on every refresh and
            // prints Azimuth with one decimal and a dot separator. For example, 123.46 is shown as
            // "123.5".
            return new List<IScreen>
                   {
                       new TextBoxViewModel<PackageForWordUpdate<SArincWord017>>(a => ((iEntity)a.Word.Word.SourceIDItemProxyType()).Title,
                                                                                 a => a.Word.Word.SourceIDGetInstance().
                                                                                        GetBitfieldStringValue()),
                       new TextBoxViewModel<PackageForWordUpdate<SArincWord017>>(_ => "Курс, °",
                                                                                 a => new ArincWord017(a.Word.Word).
                                                                                        Azimuth.
                                                                                        ToString("F1",
                                                                                                 CultureInfo.
                                                                                                    InvariantCulture))
                   };
        }

        /// <summary>Обновляет данные</summary>
        public override void Update(PackageForGroupUpdateIls pack)
        {
            var word = new ArincWord017(Getter(pack).Word.Word);
            // The summary reads the same decoded word as the fields. For example, an azimuth of
            // 87.04 gives "Азимут: 87.0°".
            BasicData = $"Азимут: {word.Azimuth:F1}°";
            // The base sets IsExist from the interval statistics and then refreshes every field
            // from the same package.
            base.Update(pack);
        }
    }
}

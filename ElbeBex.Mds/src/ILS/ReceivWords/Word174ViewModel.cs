/*
 * Shows received ILS word 174, a deviation word, as a group of read-only fields. Its package
 * getter passes value, interval and transfer statistics, so besides the decoded word it can show
 * the minimum and maximum of the value. GetWordFields supplies source ID, DDM, SSM and the min/max
 * pair, and the base appends its interval and sent/received fields. Update builds a one-line DDM
 * summary and then lets the base set the presence flag and refresh each field.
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
    /// isEmptyDisplayName yields a null title; otherwise the title is the item's entity title with
    /// a fixed suffix. ValueStatistics is filled here, so the min/max field below can read it. When
    /// channelGetter is null, the base substitutes one that returns null, and the base's
    /// Update(IlsPackage) then has no effect.
    /// </summary>
    public class Word174ViewModel : WordBaseViewModel<SArincWord174>
    {
        /// <summary>Initializes a new instance of the <see cref="Word174ViewModel" /> class.</summary>
        public Word174ViewModel(Func<IlsPackage, PackageForGroupUpdateIls> channelGetter = null,
                                bool isEmptyDisplayName = false)
            : base(a => isEmptyDisplayName
                            ? null
                            : ((iEntity)a.Words.Word174ItemProxyType()).Title + ". Отклонение глиссады",
                   a =>new PackageForWordUpdate<SArincWord174>
            {
                Word = a.Words.Word174,
                ValueStatistics = a.ValueStatistics.Word174,
                IntervalStatistics = a.IntervalStatistics.Word174,
                TransferStatistic = a.TransferStatistic.Word174
            }, channelGetter)
        {
        }

        /// <summary>
        /// This is called while the base constructor runs, so it must only create field view models
        /// and not rely on this class's constructor body.
        /// </summary>
        protected override IEnumerable<IScreen> GetWordFields()
        {
            // The DDM value is rounded to two places and printed with a dot; it is not scaled. The
            // min/max values from ValueStatistics are multiplied by 100 before rounding, so 0.5
            // and -0.25 show as "50.00" and "-25.00". Source ID and SSM show the word's bitfield
            // texts under their entity titles.
            return new List<IScreen>
                   {
                       new TextBoxViewModel<PackageForWordUpdate<SArincWord174>>(a => ((iEntity)a.Word.Word.SourceIDItemProxyType()).Title,
                                                                                 a => a.Word.Word.SourceIDGetInstance().
                                                                                        GetBitfieldStringValue()),
                       new TextBoxViewModel<PackageForWordUpdate<SArincWord174>>(a => ((iEntity)a.Word.Word.BinaryDDMItemProxyType()).Title + ", %",
                                                                                 a => Math.Round(new ArincWord174(a.Word.Word).
                                                                                            Ddm, 2).
                                                                                        ToString("F2",
                                                                                                 CultureInfo.InvariantCulture)),
                       new TextBoxViewModel<PackageForWordUpdate<SArincWord174>>(a => ((iEntity)a.Word.Word.SsmItemProxyType()).Title,
                                                                                 a => a.Word.Word.SsmGetInstance().
                                                                                        GetBitfieldStringValue()),
                       new TextBoxTwoValuesViewModel<PackageForWordUpdate<SArincWord174>>(_ => "Отклонение (мин./макс.)",
                                                                                          a => new[]
                                                                                                {
                                                                                                    Math.Round(
                                                                                                        a.ValueStatistics.
                                                                                                            MinValue *
                                                                                                        100, 2).ToString(
                                                                                                        "F2",
                                                                                                        CultureInfo.
                                                                                                            InvariantCulture),
                                                                                                    Math.Round(
                                                                                                        a.ValueStatistics.
                                                                                                            MaxValue *
                                                                                                        100, 2).ToString(
                                                                                                        "F2",
                                                                                                        CultureInfo.
                                                                                                            InvariantCulture)
                                                                                                })
                   };
        }

        /// <summary>Обновляет данные</summary>
        public override void Update(PackageForGroupUpdateIls pack)
        {
            var word = new ArincWord174(Getter(pack).Word.Word);
            // The summary rounds Ddm the same way as the DDM field; e.g. -0.876 gives "Отклонение:
            // -0.88 %".
            BasicData = $"Отклонение: {Math.Round(word.Ddm, 2):F2} %";
            // The base then sets IsExist and refreshes each field from the same package.
            base.Update(pack);
        }
    }
}

/*
 * Shows received ILS word 173, a deviation word, as a group of read-only fields. Unlike the course
 * and frequency words, its package getter also carries ValueStatistics, and that feeds a
 * minimum/maximum field. GetWordFields builds four fields: source ID, decoded DDM, SSM and the
 * min/max pair. The base appends its interval and transfer fields after these. Update writes a DDM
 * summary, and then the base sets the presence flag and refreshes every field.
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
    /// The title is null when isEmptyDisplayName is set, otherwise the item's entity title plus a
    /// fixed suffix. The getter copies the word's value, interval and transfer statistics into one
    /// package, so the min/max field depends on ValueStatistics being present. A null channelGetter
    /// becomes one that returns null in the base.
    /// </summary>
    public class Word173ViewModel : WordBaseViewModel<SArincWord173>
    {
        /// <summary>Initializes a new instance of the <see cref="Word173ViewModel" /> class.</summary>
        public Word173ViewModel(Func<IlsPackage, PackageForGroupUpdateIls> channelGetter = null,
                                bool isEmptyDisplayName = false)
            : base(a => isEmptyDisplayName
                            ? null
                            : ((iEntity)a.Words.Word173ItemProxyType()).Title + ". Отклонение курса",
                   a =>new PackageForWordUpdate<SArincWord173>
            {
                Word = a.Words.Word173,
                ValueStatistics = a.ValueStatistics.Word173,
                IntervalStatistics = a.IntervalStatistics.Word173,
                TransferStatistic = a.TransferStatistic.Word173
            }, channelGetter)
        {
        }

        /// <summary>
        /// The base constructor invokes this method before this constructor's body runs. Its fields
        /// are shown before the base's shared ones.
        /// </summary>
        protected override IEnumerable<IScreen> GetWordFields()
        {
            // The DDM field prints ArincWord173.Ddm as read, rounded to two places. For the
            // min/max pair, the statistics are first multiplied by 100 and then rounded and
            // printed with a dot. For example, MinValue -0.5 and MaxValue 0.25 show as "-50.00"
            // and "25.00". The SSM and source ID fields take their labels and text from the word's
            // bitfield descriptions.
            return new List<IScreen>
                   {
                       new TextBoxViewModel<PackageForWordUpdate<SArincWord173>>(a => ((iEntity)a.Word.Word.SourceIDItemProxyType()).Title,
                                                                                 a => a.Word.Word.SourceIDGetInstance().
                                                                                        GetBitfieldStringValue()),
                       new TextBoxViewModel<PackageForWordUpdate<SArincWord173>>(a => ((iEntity)a.Word.Word.BinaryDDMItemProxyType()).Title + ", %",
                                                                                 a => Math.Round(new ArincWord173(a.Word.Word).
                                                                                            Ddm, 2).
                                                                                        ToString("F2",
                                                                                                 CultureInfo.InvariantCulture)),
                       new TextBoxViewModel<PackageForWordUpdate<SArincWord173>>(a => ((iEntity)a.Word.Word.SsmItemProxyType()).Title,
                                                                                 a => a.Word.Word.SsmGetInstance().
                                                                                        GetBitfieldStringValue()),
                       new TextBoxTwoValuesViewModel<PackageForWordUpdate<SArincWord173>>(_ => "Отклонение (мин./макс.)",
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
            var word = new ArincWord173(Getter(pack).Word.Word);
            // The summary rounds Ddm the same way as the field, so a Ddm of 1.234 gives
            // "Отклонение: 1.23 %".
            BasicData = $"Отклонение: {Math.Round(word.Ddm, 2):F2} %";
            // The base sets IsExist from the interval statistics and refreshes all fields,
            // including the min/max pair.
            base.Update(pack);
        }
    }
}

/*
 * Shows the received word Word005 as a titled group with its source field, azimuth offset and the
 * offset's min/max statistics. The constructor hands the base class a caption builder and a
 * projection that lifts Word005 and its three statistics out of the group package. GetWordFields
 * builds field view models that read the projected package. Update refreshes the one-line summary
 * and then passes the group package on to the base.
 */
using ElbeBex.View;
using System;
using System.Collections.Generic;
using System.Globalization;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using Net.Services.Mds;

namespace ElbeBex.Mds.VOR.ReceivWords
{
    public class Word005ViewModel : WordBaseViewModel<SArincWord005>
    {
        /// <summary>
        /// With isEmptyDisplayName true, the caption builder returns null instead of the item title
        /// plus suffix. channelGetter is passed through as given, so it may be null.
        /// </summary>
        public Word005ViewModel(Func<VorPackage, PackageForGroupUpdateVor> channelGetter = null,
            bool isEmptyDisplayName = false) :
            base(a => isEmptyDisplayName ? null : ((iEntity)a.Words.Word005ItemProxyType()).Title + ". Отклонение от заданного азимута",
                a => new PackageForWordUpdate<SArincWord005>()
                {
                    Word = a.Words.Word005,
                    ValueStatistics = a.ValueStatistics.Word005,
                    IntervalStatistics = a.IntervalStatistics.Word005,
                    TransferStatistic = a.TransferStatistic.Word005
                }, channelGetter)
        {
        }

        /// <summary>
        /// Values are rounded to two places and printed with the invariant culture, so 1.006 shows
        /// as "1.01" with a point separator under any locale. The min/max field relies on
        /// ValueStatistics, which the projection fills from Word005's statistics.
        /// </summary>
        protected override IEnumerable<Caliburn.Micro.IScreen> GetWordFields()
        {
            return new List<Caliburn.Micro.IScreen>()
            {
                new TextBoxViewModel<PackageForWordUpdate<SArincWord005>>(a => ((iEntity)a.Word.Word.SourceIDItemProxyType()).Title,
                    a => a.Word.Word.SourceIDGetInstance().GetBitfieldStringValue()),
                new TextBoxViewModel<PackageForWordUpdate<SArincWord005>>(a => ((iEntity)a.Word.Word.AzimutOffsetItemProxyType()).Title + ", °",
                    a => Math.Round(new ArincWord005(a.Word.Word).AzimuthOffset, 2).ToString("F2", CultureInfo.InvariantCulture)),
                new TextBoxTwoValuesViewModel<PackageForWordUpdate<SArincWord005>>(a => $"Отклонение (мин./макс.), °", a =>
                    new[] { Math.Round(a.ValueStatistics.MinValue, 2).ToString("F2", CultureInfo.InvariantCulture), Math.Round(a.ValueStatistics.MaxValue, 2).ToString("F2", CultureInfo.InvariantCulture) }),
            };
        }

        /// <summary>
        /// The summary is formatted with the current culture, so its decimal separator can differ
        /// from the invariant-culture text in the fields.
        /// </summary>
        public override void Update(PackageForGroupUpdateVor pack)
        {
            var word = new ArincWord005(Getter(pack).Word.Word);
            BasicData = $"Отклонение: {Math.Round(word.AzimuthOffset, 2):F2}°";
            base.Update(pack);
        }
    }
}

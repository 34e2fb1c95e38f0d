/*
 * Shows the received word Word100 as a titled group with its source field and azimuth, plus a
 * one-line azimuth summary. The constructor gives the base class a caption builder and a
 * projection that picks Word100 with its interval and transfer statistics, leaving ValueStatistics
 * null. The azimuth field takes its caption from the BinaryAngle item's title, while its value
 * comes from ArincWord100.Azimuth.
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
    public class Word100ViewModel : WordBaseViewModel<SArincWord100>
    {
        public Word100ViewModel(Func<VorPackage, PackageForGroupUpdateVor> channelGetter = null,
            bool isEmptyDisplayName = false) :
            base(a => isEmptyDisplayName ? null : ((iEntity)a.Words.Word100ItemProxyType()).Title + ". Азимут заданный №1 (ДК)",
                a => new PackageForWordUpdate<SArincWord100>()
                {
                    Word = a.Words.Word100,
                    ValueStatistics = null,
                    IntervalStatistics = a.IntervalStatistics.Word100,
                    TransferStatistic = a.TransferStatistic.Word100

                }, channelGetter)
        {
        }

        /// <summary>
        /// Azimuth is rounded to two places and printed with the invariant culture, so 45.678 shows
        /// as "45.68".
        /// </summary>
        protected override IEnumerable<Caliburn.Micro.IScreen> GetWordFields()
        {
            return new List<Caliburn.Micro.IScreen>()
            {
                new TextBoxViewModel<PackageForWordUpdate<SArincWord100>>(a => ((iEntity)a.Word.Word.SourceIDItemProxyType()).Title,
                    a => a.Word.Word.SourceIDGetInstance().GetBitfieldStringValue()),
                new TextBoxViewModel<PackageForWordUpdate<SArincWord100>>(a => ((iEntity)a.Word.Word.BinaryAngleItemProxyType()).Title + ", °",
                    a => Math.Round(new ArincWord100(a.Word.Word).Azimuth, 2).ToString("F2", CultureInfo.InvariantCulture)),
            };
        }

        /// <summary>
        /// The summary rounds the same way but formats with the current culture.
        /// </summary>
        public override void Update(PackageForGroupUpdateVor pack)
        {
            var word = new ArincWord100(Getter(pack).Word.Word);
            BasicData = $"Азимут: {Math.Round(word.Azimuth, 2):F2}°";
            base.Update(pack);
        }
    }
}

/*
 * Shows the received word Word110 as a titled group with its source field and azimuth, plus a
 * one-line azimuth summary. The constructor gives the base class a caption builder and a
 * projection that picks Word110 with its interval and transfer statistics, leaving ValueStatistics
 * null. The azimuth field takes its caption from the BinaryAngle item's title, while its value
 * comes from ArincWord110.Azimuth.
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
    public class Word110ViewModel : WordBaseViewModel<SArincWord110>
    {
        public Word110ViewModel(Func<VorPackage, PackageForGroupUpdateVor> channelGetter = null,
            bool isEmptyDisplayName = false) :
            base(a => isEmptyDisplayName ? null : ((iEntity)a.Words.Word110ItemProxyType()).Title + ". Азимут заданный №2 (ДК)",
                a => new PackageForWordUpdate<SArincWord110>()
                {
                    Word = a.Words.Word110,
                    ValueStatistics = null,
                    IntervalStatistics = a.IntervalStatistics.Word110,
                    TransferStatistic = a.TransferStatistic.Word110
                }, channelGetter)
        {
        }

        /// <summary>
        /// Azimuth is rounded to two places and printed with the invariant culture, so 270.004
        /// shows as "270.00".
        /// </summary>
        protected override IEnumerable<Caliburn.Micro.IScreen> GetWordFields()
        {
            return new List<Caliburn.Micro.IScreen>()
            {
                new TextBoxViewModel<PackageForWordUpdate<SArincWord110>>(a => ((iEntity)a.Word.Word.SourceIDItemProxyType()).Title,
                    a => a.Word.Word.SourceIDGetInstance().GetBitfieldStringValue()),
                new TextBoxViewModel<PackageForWordUpdate<SArincWord110>>(a => ((iEntity)a.Word.Word.BinaryAngleItemProxyType()).Title + ", °",
                    a => Math.Round(new ArincWord110(a.Word.Word).Azimuth, 2).ToString("F2", CultureInfo.InvariantCulture)),
            };
        }

        /// <summary>
        /// The summary rounds like the field but formats with the current culture.
        /// </summary>
        public override void Update(PackageForGroupUpdateVor pack)
        {
            var word = new ArincWord110(Getter(pack).Word.Word);
            BasicData = $"Азимут: {Math.Round(word.Azimuth, 2):F2}°";
            base.Update(pack);
        }
    }
}

/*
 * Shows the received word Word027 as a titled group with its source field and azimuth, plus a
 * one-line azimuth summary. The constructor gives the base class a caption builder and a
 * projection that picks Word027 with its interval and transfer statistics. ValueStatistics is left
 * null because no field reads it. Update writes the summary and then passes the group package on
 * to the base.
 */
using ElbeBex.View;
using System;
using System.Collections.Generic;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using Net.Services.Mds;

namespace ElbeBex.Mds.VOR.ReceivWords
{
    public class Word027ViewModel : WordBaseViewModel<SArincWord027>
    {
        public Word027ViewModel(Func<VorPackage, PackageForGroupUpdateVor> channelGetter = null,
            bool isEmptyDisplayName = false) :
            base(a => isEmptyDisplayName ? null : ((iEntity)a.Words.Word027ItemProxyType()).Title + ". Азимут заданный №2 (ДДК)",
                a => new PackageForWordUpdate<SArincWord027>()
                {
                    Word = a.Words.Word027,
                    ValueStatistics = null,
                    IntervalStatistics = a.IntervalStatistics.Word027,
                    TransferStatistic = a.TransferStatistic.Word027
                }, channelGetter)
        {
        }

        /// <summary>
        /// Azimuth uses plain ToString, so it gets no rounding and no fixed culture, unlike the F2
        /// fields elsewhere.
        /// </summary>
        protected override IEnumerable<Caliburn.Micro.IScreen> GetWordFields()
        {
            return new List<Caliburn.Micro.IScreen>()
            {
                new TextBoxViewModel<PackageForWordUpdate<SArincWord027>>(a => ((iEntity)a.Word.Word.SourceIDItemProxyType()).Title,
                    a => a.Word.Word.SourceIDGetInstance().GetBitfieldStringValue()),
                new TextBoxViewModel<PackageForWordUpdate<SArincWord027>>(a => $"Азимут, °", a =>
                    new ArincWord027(a.Word.Word).Azimuth.ToString())
            };
        }

        /// <summary>
        /// The summary shows the same raw azimuth as the field, with no rounding.
        /// </summary>
        public override void Update(PackageForGroupUpdateVor pack)
        {
            var word = new ArincWord027(Getter(pack).Word.Word);
            BasicData = $"Азимут: {word.Azimuth}°";
            base.Update(pack);
        }
    }
}

/*
 * Shows the received word Word024 as a titled group with its source field and azimuth, plus a
 * one-line azimuth summary. The constructor gives the base class a caption builder and a
 * projection that picks Word024 with its interval and transfer statistics. ValueStatistics stays
 * null, and no field here reads it. Update sets the summary first and then hands the group package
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
    public class Word024ViewModel : WordBaseViewModel<SArincWord024>
    {
        public Word024ViewModel(Func<VorPackage, PackageForGroupUpdateVor> channelGetter = null,
            bool isEmptyDisplayName = false) :
            base(a => isEmptyDisplayName ? null : ((iEntity)a.Words.Word024ItemProxyType()).Title + ". Азимут заданный №1 (ДДК)",
                a => new PackageForWordUpdate<SArincWord024>()
                {
                    Word = a.Words.Word024,
                    ValueStatistics = null,
                    IntervalStatistics = a.IntervalStatistics.Word024,
                    TransferStatistic = a.TransferStatistic.Word024
                }, channelGetter)
        {
        }

        /// <summary>
        /// Azimuth is printed with plain ToString, so it is not rounded and it follows the current
        /// culture.
        /// </summary>
        protected override IEnumerable<Caliburn.Micro.IScreen> GetWordFields()
        {
            return new List<Caliburn.Micro.IScreen>()
            {
                new TextBoxViewModel<PackageForWordUpdate<SArincWord024>>(a => ((iEntity)a.Word.Word.SourceIDItemProxyType()).Title,
                    a => a.Word.Word.SourceIDGetInstance().GetBitfieldStringValue()),
                new TextBoxViewModel<PackageForWordUpdate<SArincWord024>>(a => $"Азимут, °", a =>
                    new ArincWord024(a.Word.Word).Azimuth.ToString())
            };
        }

        /// <summary>
        /// The summary shows the same unrounded azimuth as the field.
        /// </summary>
        public override void Update(PackageForGroupUpdateVor pack)
        {
            var word = new ArincWord024(Getter(pack).Word.Word);
            BasicData = $"Азимут: {word.Azimuth}°";
            base.Update(pack);
        }
    }
}

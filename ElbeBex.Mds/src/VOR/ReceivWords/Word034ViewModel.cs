/*
 * Shows the received word Word034 as a titled group with its source field, a tuning frequency in
 * MHz and the AfuVORfailure bitfield, plus a one-line frequency summary. The constructor gives the
 * base class a caption builder and a projection that picks Word034 with its interval and transfer
 * statistics, leaving ValueStatistics null. GetWordFields builds the three fields against the
 * projected package. Update sets the summary before handing the group package to the base.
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
    public class Word034ViewModel : WordBaseViewModel<SArincWord034>
    {
        public Word034ViewModel(Func<VorPackage, PackageForGroupUpdateVor> channelGetter = null,
            bool isEmptyDisplayName = false) :
            base(a => isEmptyDisplayName ? null : ((iEntity)a.Words.Word034ItemProxyType()).Title + ". Частота настройки",
                a => new PackageForWordUpdate<SArincWord034>()
                {
                    Word = a.Words.Word034,
                    ValueStatistics = null,
                    IntervalStatistics = a.IntervalStatistics.Word034,
                    TransferStatistic = a.TransferStatistic.Word034
                }, channelGetter)
        {
        }

        /// <summary>
        /// The F2 format alone rounds the frequency here; the invariant culture makes 112.3 print
        /// as "112.30" under any locale.
        /// </summary>
        protected override IEnumerable<Caliburn.Micro.IScreen> GetWordFields()
        {
            return new List<Caliburn.Micro.IScreen>()
            {
                new TextBoxViewModel<PackageForWordUpdate<SArincWord034>>(a => ((iEntity)a.Word.Word.SourceIDItemProxyType()).Title,
                    a => a.Word.Word.SourceIDGetInstance().GetBitfieldStringValue()),
                new TextBoxViewModel<PackageForWordUpdate<SArincWord034>>(a => $"Частота, МГц", a =>
                    new ArincWord034(a.Word.Word).Frequence.ToString("F2", CultureInfo.InvariantCulture)),
                new TextBoxViewModel<PackageForWordUpdate<SArincWord034>>(a => ((iEntity)a.Word.Word.AfuVORfailureItemProxyType()).Title,
                    a => a.Word.Word.AfuVORfailureGetInstance().GetBitfieldStringValue())
            };
        }

        /// <summary>
        /// The summary uses F2 with the current culture, so its separator may differ from the
        /// field's.
        /// </summary>
        public override void Update(PackageForGroupUpdateVor pack)
        {
            var word = new ArincWord034(Getter(pack).Word.Word);
            BasicData = $"Частота: {word.Frequence:F2}МГц";
            base.Update(pack);
        }
    }
}

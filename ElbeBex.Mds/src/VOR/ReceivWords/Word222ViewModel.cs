/*
 * Shows the received word Word222 as a titled group of five fields: source, azimuth, min/max
 * statistics, Ssm and SpanMarker. The constructor gives the base class a caption builder and a
 * projection that picks Word222 with its value, interval and transfer statistics. ValueStatistics
 * has to be set here because the min/max field reads its MinValue and MaxValue. Update writes the
 * rounded azimuth summary and then hands the group package to the base.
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
    public class Word222ViewModel : WordBaseViewModel<SArincWord222>
    {
        public Word222ViewModel(Func<VorPackage, PackageForGroupUpdateVor> channelGetter = null,
            bool isEmptyDisplayName = false) :
            base(a => isEmptyDisplayName ? null : ((iEntity)a.Words.Word222ItemProxyType()).Title + ". Азимут магнитный",
                a => new PackageForWordUpdate<SArincWord222>()
                {
                    Word = a.Words.Word222,
                    ValueStatistics = a.ValueStatistics.Word222,
                    IntervalStatistics = a.IntervalStatistics.Word222,
                    TransferStatistic = a.TransferStatistic.Word222
                }, channelGetter)
        {
        }

        /// <summary>
        /// Numeric values are rounded to two places and printed with the invariant culture, so a
        /// min of 0.004 and a max of 1.999 show as "0.00" and "2.00". The Ssm and SpanMarker fields
        /// show their bitfield string values.
        /// </summary>
        protected override IEnumerable<Caliburn.Micro.IScreen> GetWordFields()
        {
            return new List<Caliburn.Micro.IScreen>()
            {
                new TextBoxViewModel<PackageForWordUpdate<SArincWord222>>(a => ((iEntity)a.Word.Word.SourceIDItemProxyType()).Title,
                    a => a.Word.Word.SourceIDGetInstance().GetBitfieldStringValue()),
                new TextBoxViewModel<PackageForWordUpdate<SArincWord222>>(a => $"Азимут, °", a =>
                    Math.Round(new ArincWord222(a.Word.Word).Azimuth, 2).ToString("F2", CultureInfo.InvariantCulture)),
                new TextBoxTwoValuesViewModel<PackageForWordUpdate<SArincWord222>>(a => $"Отклонение (мин./макс.), °", a =>
                    new[] { Math.Round(a.ValueStatistics.MinValue, 2).ToString("F2", CultureInfo.InvariantCulture), Math.Round(a.ValueStatistics.MaxValue, 2).ToString("F2", CultureInfo.InvariantCulture) }),
                new TextBoxViewModel<PackageForWordUpdate<SArincWord222>>(a => ((iEntity)a.Word.Word.SsmItemProxyType()).Title,
                    a => a.Word.Word.SsmGetInstance().GetBitfieldStringValue()),
                new TextBoxViewModel<PackageForWordUpdate<SArincWord222>>(a => ((iEntity)a.Word.Word.SpanMarkerItemProxyType()).Title,
                    a => a.Word.Word.SpanMarkerGetInstance().GetBitfieldStringValue()),
            };
        }

        /// <summary>
        /// The summary rounds like the azimuth field but formats with the current culture.
        /// </summary>
        public override void Update(PackageForGroupUpdateVor pack)
        {
            var word = new ArincWord222(Getter(pack).Word.Word);
            BasicData = $"Азимут: {Math.Round(word.Azimuth, 2):F2}°";
            base.Update(pack);
        }
    }
}

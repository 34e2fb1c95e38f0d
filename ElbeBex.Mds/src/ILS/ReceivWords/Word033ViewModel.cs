/*
 * Shows received ILS word 033 as a group of read-only fields. The constructor gives the shared
 * base a title function and a getter that selects this word's word, interval and transfer data
 * from a group update package. GetWordFields decodes four values from the word, and the base
 * appends its interval and sent/received fields after them. Update writes a frequency summary and
 * then hands the package to the base, which sets the presence flag and refreshes every field.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Caliburn.Micro;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using Net.Services.Mds;

// ReSharper disable once CheckNamespace
namespace ElbeBex.Mds.ILS.ReceivWords
{
    /// <summary>
    /// ValueStatistics is left null in the package getter, so none of this word's fields may use
    /// it. Passing isEmptyDisplayName makes the title null. A null channelGetter makes the base's
    /// Update(IlsPackage) return without doing anything.
    /// </summary>
    public class Word033ViewModel : WordBaseViewModel<SArincWord033>
    {
        /// <summary>Initializes a new instance of the <see cref="Word033ViewModel" /> class.</summary>
        public Word033ViewModel(Func<IlsPackage, PackageForGroupUpdateIls> channelGetter = null,
                                bool isEmptyDisplayName = false)
            : base(a => isEmptyDisplayName
                            ? null
                            : ((iEntity)a.Words.Word033ItemProxyType()).Title + ". Частота настройки",
                   a =>
                new PackageForWordUpdate<SArincWord033>
                {
                    Word = a.Words.Word033,
                    ValueStatistics = null,
                    IntervalStatistics = a.IntervalStatistics.Word033,
                    TransferStatistic = a.TransferStatistic.Word033
                },
                channelGetter)
        {
        }

        /// <summary>
        /// This runs inside the base constructor, before this class's constructor body, so it must
        /// only build field view models.
        /// </summary>
        protected override IEnumerable<IScreen> GetWordFields()
        {
            // The field order here is the on-screen order: source ID, frequency, work mode and
            // landing gear. The first, third and fourth fields take both their label and their
            // value from the word's own bitfield descriptions. The frequency is decoded through
            // ArincWord033 and printed with two decimals and a dot, so 110.3 becomes "110.30".
            return new List<IScreen>
                   {
                       new TextBoxViewModel<PackageForWordUpdate<SArincWord033>>(a => ((iEntity)a.Word.Word.SourceIDItemProxyType()).Title,
                                                                                 a => a.Word.Word.SourceIDGetInstance().
                                                                                        GetBitfieldStringValue()),
                       new TextBoxViewModel<PackageForWordUpdate<SArincWord033>>(_ => "Частота, МГц",
                                                                                 a => new ArincWord033(a.Word.Word).
                                                                                          Frequence.
                                                                                          ToString("F2",
                                                                                                   CultureInfo.
                                                                                                      InvariantCulture)),
                       new TextBoxViewModel<PackageForWordUpdate<SArincWord033>>(a => ((iEntity)a.Word.Word.WorkModeItemProxyType()).Title,
                                                                                 a => a.Word.Word.WorkModeGetInstance().
                                                                                        GetBitfieldStringValue()),
                       new TextBoxViewModel<PackageForWordUpdate<SArincWord033>>(a => ((iEntity)a.Word.Word.LandingGearItemProxyType()).Title,
                                                                                 a => a.Word.Word.LandingGearGetInstance().
                                                                                        GetBitfieldStringValue())
                   };
        }

        /// <summary>Обновляет данные</summary>
        public override void Update(PackageForGroupUpdateIls pack)
        {
            var word = new ArincWord033(Getter(pack).Word.Word);
            // The summary uses the same two-decimal format as the frequency field, e.g. 108.1
            // gives "Частота: 108.10МГц".
            BasicData = $"Частота: {word.Frequence:F2}МГц";
            // The base sets IsExist from the interval statistics and refreshes the fields.
            base.Update(pack);
        }
    }
}

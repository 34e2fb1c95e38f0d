/*
 * Shows received count, error count and error percentage for one technical-statistics entry, which
 * the getter passed to the base selects from the channel set. As an observer of channel-set
 * samples it forwards each valid sample to Update, and it ignores errors and completion.
 */
using System;
using Caliburn.Micro;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services.ASCD;

namespace ElbeBex.Mds.ManualMode
{
    public class TechnicalStatisticsViewModel : ControlsGroupViewModel<SArincTechStatsChannels, SArincTechStats>,
        IObserver<Sample<SArincTechStatsChannels>>
    {
        public TechnicalStatisticsViewModel(
            Func<SArincTechStatsChannels, string> title,
            Func<SArincTechStatsChannels, SArincTechStats> getter)
            : base(title, getter)
        {
            this.DisplayName = @"Канал";

            ActivateItem(
                new TextBlockViewModel<SArincTechStats>(
                    a => ((iEntity) a.ReceivedItemProxyType()).Title,
                    a => a.Received.ToString()));

            ActivateItem(
                new TextBlockViewModel<SArincTechStats>(
                    a => ((iEntity) a.ErrorsItemProxyType()).Title,
                    a => a.Errors.ToString()));

            ActivateItem(
                new TextBlockViewModel<SArincTechStats>(
                    a => ((iEntity) a.PercentErrorItemProxyType()).Title,
                    a => a.PercentError != 255
                             ? a.PercentError.ToString()
                             : @"—"));
        }

        public void OnNext(Sample<SArincTechStatsChannels> value)
        {
            // Error samples and null values leave the displayed figures unchanged.
            if (value.IsError || value.Value == null)
                return;

            Update(value.Value);
        }

        /// <summary>
        /// Stream errors are ignored; the last shown values stay on screen.
        /// </summary>
        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
        }
    }
}

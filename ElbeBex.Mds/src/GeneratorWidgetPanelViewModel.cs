/*
 * Panel that starts with a generator-selection widget. For each GeneratorSelectedEvent it handles,
 * it adds a Gspn1WidgetViewModel built from the event's generator and title and the injected
 * IUddbNetService.
 */
namespace ElbeBex.Mds
{
    using Caliburn.Micro;
    using Net.Services;
    using ElbeBex.View;

    public class GeneratorWidgetPanelViewModel : WidgetsPanelViewModel, IEventHanlde<GeneratorSelectedEvent>
    {
        public GeneratorWidgetPanelViewModel(IUrbHost host, IUddbNetService urb)
        {
            _urb = urb;
            IconName = "flash_outline";
            DisplayName = "Генератор";

            ActivateItem(new GeneratorSelectionViewModel(host));
        }

        /// <summary>
        /// Each event passes a new widget to ActivateItem; earlier generator widgets are not
        /// removed here.
        /// </summary>
        public void Hanlde(GeneratorSelectedEvent message)
            => ActivateItem(new Gspn1WidgetViewModel(message.Generator, _urb, message.Title));

        #region fields

        private readonly IUddbNetService _urb;

        #endregion fields
    }
}

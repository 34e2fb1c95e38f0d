/*
 * Shows the indication panels reported by the panel service as a settings section, with one child
 * view model per panel id. The constructor gets the service and starts a timer whose ticks call
 * UpdateState. UpdateState fetches the current list, creates or refreshes a child for each entry
 * through CreateOrUpdateItem, and drops children whose id is no longer reported. Add and Remove
 * only forward to the service, so their effect shows up on a later tick. SaveSettings hands the
 * service's saved settings to the user settings provider and then stops the timer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive.Linq;
using Caliburn.Micro;
using ElbeBex.Core;
using ElbeBex.UrbNet;
using ElbeBex.View;

namespace ElbeBex.IndicationPanel
{
    /// <summary>
    /// Exported through MEF as a settings section with a non-shared creation policy, so each import
    /// gets its own instance and its own polling subscription.
    /// </summary>
    [Export(typeof(ISettingsSectionViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class IndicationPanelListViewModel : Conductor<IndicationPanelViewModel>.Collection.AllActive, ISettingsSectionViewModel
    {
        /// <summary>
        /// Stays null in design mode, because the constructor returns before assigning it.
        /// </summary>
        private readonly IIndicationPanelService _service;

        public int OrderIndex
        {
            get { return 3; }
        }

        public string Id
        {
            get { return "PI2"; }
        }

        public bool IsAvalable
        {
            get { return true; }
        }

        /// <summary>
        /// After saving, even a failed save, the polling handlers are disposed, so the list stops
        /// refreshing once the settings window has closed.
        /// </summary>
        public async System.Threading.Tasks.Task SaveSettings()
        {
            try
            {
                var serviceSettings = await _service.SaveSettings();

                IoC.Get<IUserSettingsProvider>().SetAllUserSetting(serviceSettings, false);
            }
            finally
            {
                foreach (var disposable in this._handlers)
                {
                    disposable.Dispose();
                }
            }
        }

        private readonly List<IDisposable> _handlers = new List<IDisposable>();

        public IndicationPanelListViewModel()
        {
            DisplayName = Properties.Resources.IndicationPanelListViewModel_IndicationPanelListViewModel_BroadcastOnIP;

            if (Execute.InDesignMode)
            {
                GenerateDesignTimeData();
                return;
            }

            _service = UrbNetHelper.GetIndicationPanel(UrbNetService.Instance);


            // The first tick comes after 100 ms, then one every second, so ticks fall at 0.1 s,
            // 1.1 s, 2.1 s and so on.
            var observable = Observable.Timer(TimeSpan.FromMilliseconds(100), TimeSpan.FromSeconds(1));

            _handlers.Add(observable.Subscribe(_ => UpdateState()));
        }

        private async void UpdateState()
        {
            IEnumerable<IndicationPanelStateInfo> items;
            // A failed fetch skips this tick entirely, and the current children stay unchanged
            // until the next successful poll.
            try
            {
                items = await _service.GetItems();
            }
            catch (Exception)
            {
                return;
            }

            foreach (var info in items )
            {
                CreateOrUpdateItem(info);
            }

            // Children whose id is missing from the fetched list are first collected into an
            // array, so Items is not changed while it is enumerated. With children for ids 1, 2
            // and 3 and a fetch returning 1 and 3, only the child for 2 is removed.
            var oldItems = Items.Where(old => items.FirstOrDefault(info => info.Id == old.Info.Id) == null).ToArray();

            if (oldItems.Length > 0)
                Items.RemoveRange(oldItems);
        }

        private void CreateOrUpdateItem(IndicationPanelStateInfo info)
        {
            // Matching by id keeps the same child for a panel across ticks; a child is created
            // only for an id not seen before.
            var viewModel = Items.FirstOrDefault(ad => ad.Info.Id == info.Id);

            if (viewModel == null)
            {
                viewModel = new IndicationPanelViewModel(_service);
                Items.Add(viewModel);
            }

            viewModel.Info = info;
        }

        public void Add()
        {
            _service.AddNew();
        }

        public void Remove(IndicationPanelViewModel vm)
        {
            _service.Remove(vm.Info.Id);
        }

        private void GenerateDesignTimeData()
        {
            var items = new[]
            {
                new IndicationPanelViewModel(null)
                {
                    DisplayName = Properties.Resources.IndicationPanelList_IndicationPanel_COM1, 
                    HasErrors = false,
                    Direction1 = "1/2/3",
                    Direction2 = "1/2/3",
                },
                new IndicationPanelViewModel(null)
                {
                    DisplayName = Properties.Resources.IndicationPanelList_IndicationPanel_COM2,
                    HasErrors = true,
                    Direction1 = "1/2/3",
                    Direction2 = "1/2/3",
                },
                new IndicationPanelViewModel(null)
                {
                    DisplayName = Properties.Resources.IndicationPanelList_IndicationPanel_COM3, 
                    HasErrors = true,
                    Direction1 = "1/2/3",
                    Direction2 = "1/2/3",
                },
            };

            Items.AddRange(items);
        }
    }
}

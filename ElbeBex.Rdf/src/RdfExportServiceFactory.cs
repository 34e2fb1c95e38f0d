using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Caliburn.Micro;
using ElbeBex.Core;
using ElbeBex.UrbNet;

namespace ElbeBex.Rdf
{
    /// <summary>
    /// Exported as shared, so one factory and one service are used for the process.
    /// </summary>
    [Export(typeof(INetServiceFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RdfExportServiceFactory : SingletonServiceFactory<IRdfExportService>
    {
        private readonly IEventAggregator _eventAggregator;

        [ImportingConstructor]
        public RdfExportServiceFactory(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            // The service is subscribed to the aggregator at construction so it receives frame,
            // state and target-action events from the start.
            _eventAggregator.Subscribe(Service);
        }

        protected override IRdfExportService InternalCreateServiceOnce()
        {
            // One service for the process: the exporters saved when a window last closed are added once,
            // here (LoadSettings adds; a load on each window start would double them).
            var service = new RdfExportService();
            service.LoadSettings(IoC.Get<IUserSettingsProvider>().GetAllUserSetting<RdfExportListSettings>() ?? new RdfExportListSettings());
            return service;
        }

        public override async Task DisposeAsync()
        {
            // Unsubscribing before the base disposal stops new events reaching a service that is
            // being torn down.
            _eventAggregator.Unsubscribe(Service);
            await base.DisposeAsync();
        }
    }

}

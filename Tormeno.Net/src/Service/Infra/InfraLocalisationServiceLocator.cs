/*
 * Holds one process-wide localisation service that callers may replace; until one is set, lookups
 * return a built-in instance with fixed English labels. The node extension ignores the node and
 * returns that same global service.
 */
namespace Tormeno.Net.Service.Infra
{
    public static class InfraLocalisationServiceLocator
    {
        public static iInfraLocaliseService LocalisationService { get; set; }

        public static iInfraLocaliseService getLocalisationService() => LocalisationService ?? fallback;

        private static iInfraLocaliseService fallback = new DefaultLocService();

        public class DefaultLocService : iInfraLocaliseService {
            public string Kit1 => "Kit 1";

            public string Kit2 => "Kit 2";

            public string KitC => "Kit C";

            public string Unit => "Unit #";
        }
    }

    public static class InfraNodeExt
    {
        public static iInfraLocaliseService getLocaliseService(this InfraNode n) =>
            InfraLocalisationServiceLocator.getLocalisationService();
    }
}

/*
 * Builds one airport node from a DmV4 service. The airport name becomes the display name, and each
 * cluster gets a DmClusterViewModel, initialized one after another with the default cluster
 * flagged.
 */
using Net.Services.DmV4;
using ElbeBex.Core;
using ElbeBex.View;
using System.Threading;
using System.Threading.Tasks;

namespace ElbeBex.DmRcu
{
    public class DmAirportViewModel :
        ConductorAllActiveWithEvents<DmClusterViewModel>,
        ITransferable
    {
        public bool CanGoToMe { get; } = true;

        public void GoToMe()
        {
            Buble(new SelectMeEvent(this));
        }

        public async Task Init(IDmV4 dm, IAuthService auth, CancellationToken cancel)
        {
            DisplayName = dm.AirportName;

            foreach (var d in dm.Clusters)
            {
                var a = new DmClusterViewModel();

                // The child is activated before its awaited Init, so it is already in Items while
                // it loads.
                ActivateItem(a);
                await a.Init(d, cancel, dm, auth, d == dm.DefaultCluster);
            }
        }
    }
}

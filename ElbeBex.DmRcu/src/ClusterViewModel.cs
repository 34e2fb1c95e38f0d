/*
 * Builds a cluster tile whose children are one GroupViewModel per group of the given cluster, all
 * sharing the window manager, auth service and cancel token. Init and Dispose forward to every
 * child that implements IWidget, so the objects inside each group are initialised and disposed
 * through the groups.
 */
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Net.Services.DmV4;
using ElbeBex.Core;

namespace ElbeBex.DmRcu
{
    public class ClusterViewModel : TileViewModel, IWidget
    {
        private readonly IWindowManager _windowManager;
        private readonly IAuthService _authService;

        public ClusterViewModel(IWindowManager windowManager, IAuthService authService, IDm734Cluster cluster, CancellationToken cancel)
        {
            _windowManager = windowManager;
            _authService = authService;
            DisplayName = cluster.DisplayName;
            // Unlike the group tiles built below, the cluster tile is not a navigation target.
            CanGoToMe = false;

            foreach (var @group in cluster.Groups)
            {
                ActivateItem(new GroupViewModel(_windowManager, _authService, group, cancel));
            }
        }

        public sealed override void ActivateItem(TileViewModel item)
        {
            base.ActivateItem(item);
        }

        public bool IsVisible { get; set; }

        public async Task<bool> Init(CancellationToken cancelToken)
        {
            foreach (var widget in Items)
            {
                // Children are awaited one at a time, and IsInit is set only after all of them
                // finish.
                if (widget is IWidget)
                    await (widget as IWidget).Init(cancelToken);
            }
            IsInit = true;
            return await Task.FromResult(true);
        }

        public bool IsInit { get; set; }

        public void Dispose()
        {
            foreach (var vm in Items)
            {
                (vm as IWidget)?.Dispose();
            }
        }
    }
}

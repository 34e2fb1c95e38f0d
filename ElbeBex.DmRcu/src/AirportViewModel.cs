/*
 * Builds a tile that holds one ClusterViewModel child for each cluster the IDmV4 service lists,
 * and hands each child the window manager, auth service and cancellation token. Init then
 * initializes the children that are widgets, one after another, and marks the tile initialized.
 * Dispose passes disposal on to those same widget children.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Net.Services.DmV4;
using ElbeBex.Core;

namespace ElbeBex.DmRcu
{
    public class AirportViewModel : TileViewModel, IWidget, IDisposable
    {
        private readonly IWindowManager _windowManager;
        private readonly IAuthService _authService;
        private readonly IDmV4 _dm;

        public AirportViewModel(IWindowManager windowManager, IAuthService authService, IDmV4 dm, CancellationToken cancel)
        {
            _windowManager = windowManager;
            _authService = authService;
            _dm = dm;
            CanGoToMe = true;
            DisplayName = DmsRS.AirportViewModel_AirportViewModel_Airport;
            foreach (var cluster in _dm.Clusters)
            {
                ActivateItem(new ClusterViewModel(_windowManager, _authService, cluster, cancel));
            }
        }

        /// <summary>
        /// Sealed, so no subclass can override it, and the calls made from the constructor always
        /// reach the base behavior.
        /// </summary>
        public sealed override void ActivateItem(TileViewModel item)
        {
            base.ActivateItem(item);
        }

        public bool IsVisible { get; set; }
        public async Task<bool> Init(CancellationToken cancelToken)
        {
            foreach (var tileViewModel in Items)
            {
                // Children are awaited in sequence and their results are ignored; if one throws,
                // IsInit stays false and the exception reaches the caller.
                var widget = tileViewModel as IWidget;
                if (widget != null)
                    await widget.Init(cancelToken);
            }
            IsInit = true;

            return await Task.FromResult(true);
        }

        public bool IsInit { get; set; }

        public void Dispose()
        {
            foreach (var dm in Items)
            {
                (dm as IWidget)?.Dispose();
            }
        }
    }
}

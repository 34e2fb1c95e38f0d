/*
 * Builds a map tile from a layout node and its matching diagnostic node, copying position, size,
 * polar and grid values, layer and state. The detail list gets one cause view model per enabled
 * link, plus duplicate entries from a portal child when the layout opens a portal. Child layout
 * nodes become child tiles recursively whenever a diagnostic child with the same full name exists.
 * State changes are applied on the UI thread and bubble an event with the previous state, while
 * GoToMe and the disable handler act on the built tree.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using Tormeno.Net.Desc.DSL.Lens;
using Tormeno.Net.Service.Diag;
using ElbeBex.Core;
using ElbeBex.View;

namespace ElbeBex.Diag
{
    public class DiagTileViewModel : TileViewModel, IEventHanlde<UpdateDiagTileStateEvent>
    {
        /// <summary>
        /// Kept so that Hanlde can reread the node's disabled flag later.
        /// </summary>
        private readonly DiagSymbolNode _diag;

        public DiagTileViewModel(LensNode lens, DiagSymbolNode diag)
        {
            _diag = diag;


            DisplayName = diag.DispalyName;
            Id = diag.FullName;

            X = lens.LayoutOption.Position.X;
            Y = lens.LayoutOption.Position.Y;
            W = lens.LayoutOption.Size.Width;
            H = lens.LayoutOption.Size.Height;
            // A missing polar position leaves both the angle and the radius at 0.
            Phy = lens.PolarPosition?.Phi ?? 0;
            Radial = lens.PolarPosition?.Radius ?? 0;
            GridW = lens.LayoutOption.Grid.Width;
            GridH = lens.LayoutOption.Grid.Height;
            LayerName = lens.Layer;
            CurrentLayerName = LayerName;
            // Blank or whitespace-only text becomes null rather than an empty description.
            Desc = string.IsNullOrWhiteSpace(diag.Type.Text) ? null : diag.Type.Text;
            NetPath = diag.NetPath;
            LastProblemCause = false;
            ProblemCause = false;
            State = ConvertState(diag.State);

            // The style is queued onto the UI thread, so it may still be unset when the
            // constructor returns.
            Execute.BeginOnUIThread(() => { TileStyle = lens.ViewOption.Style as TileStyleViewModel; });

            foreach (var cause in diag.Links.Where(a => !a.Disabled))
                Details.Add(new DiagCauseViewModel(diag.DeviceInstance, cause.Instance));

            // Portal causes also skip links whose type title is null or empty, and they are marked
            // as duplicates.
            if (lens.openPortal() != null)
            {
                CanGoToMe = true;
                var portal = lens.openPortal();
                // The result is used without a null check, so the portal name must match a
                // diagnostic child.
                var diagChild = diag.getChildByName(portal.Name);
                foreach (var cause in diagChild.Links.Where(a => !a.Disabled && !string.IsNullOrEmpty(a.Type.Title)))
                    Details.Add(new DiagCauseViewModel(diagChild.DeviceInstance, cause.Instance, true));
            }

            foreach (var lensChild in lens.Childs)
            {
                // If no child matches by full name, no tile is created for that lens child.
                var diagChild = diag.Childs.FirstOrDefault(a => a.FullName == lensChild.FullName);
                if (diagChild == null) continue;
                var child = new DiagTileViewModel(lensChild, diagChild);
                // Child tiles become this tile's items, which GoToMe relies on through Items[0].
                ActivateItem(child);
            }

            diag.onStateChanged += node =>
            {
                Execute.BeginOnUIThread(() =>
                {
                    // The old state is saved before State is overwritten, so the bubbled event
                    // carries the state from before this change.
                    _prevState = State;
                    DisplayName = diag.DispalyName;
                    State = ConvertState(node.State);
                    IsDisabled = node.Disabled;
                    // The view is expanded only when the tile sits on its own layer and is not
                    // disabled.
                    IsExpanView = CurrentLayerName == LayerName && !IsDisabled;
                    // This keeps the previous ProblemCause, giving one step of history.
                    LastProblemCause = ProblemCause;
                    ProblemCause = node.ProblemCause;
                    this.Buble(new TileMyStateChangedEvent(this, _prevState));
                });
            };
        }

        private StateEnum ConvertState(eCauseState nodeState)
        {
            switch (nodeState)
            {
                case eCauseState.Ok:
                    return StateEnum.Ok;
                case eCauseState.Warning:
                    return StateEnum.Warning;
                case eCauseState.Alarm:
                    return StateEnum.Alarm;
                case eCauseState.Unknown:
                    return StateEnum.Unknown;
                default:
                    throw new ArgumentOutOfRangeException(nameof(nodeState), nodeState, null);
            }
        }

        public override void GoToMe()
        {
            // A nested tile hands navigation to its first child and selects it, while a top-level
            // tile navigates to itself. A nested tile with no children does nothing.
            if (!CanGoToMe) return;

            if (Parent is TileViewModel)
            {
                if (Items.Count <= 0) return;

                Items[0].Selected = true;
                this.Buble(new GoToTileEvent(Items[0]));
            }
            else
            {
                this.Buble(new GoToTileEvent(this));
            }
        }

        /// <summary>
        /// Recomputes only the disabled and expanded-view flags from the node; state and problem
        /// flags are left unchanged.
        /// </summary>
        public void Hanlde(UpdateDiagTileStateEvent message)
        {
            IsDisabled = _diag.Disabled;
            IsExpanView = CurrentLayerName == LayerName && !IsDisabled;
        }
    }
}

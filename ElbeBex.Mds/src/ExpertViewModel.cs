/*
 * Builds a manual-control widget panel over one IAscd device by creating twelve widgets on its
 * driver, ten of which also get the IUddbNetService, and adding them in order. It subscribes to
 * the device's BlocksConnected value. On every change, and once at construction, it passes the
 * connected-blocks state to each widget that implements IUpdatable<EConnectedBlocksEnum> and sets
 * the status bar text. The subscription is disposed when the panel is closed.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using CommonKit;
using Net.Services;
using Net.Services.ASCD;
using Net.Services.Mds;

namespace ElbeBex.Mds
{
    public class ExpertViewModel : WidgetsPanelViewModel
    {
        /// <summary>
        /// Subscription to BlocksConnected, kept so it can be disposed on close.
        /// </summary>
        private IDisposable _onBlockCn;

        public ExpertViewModel(IAscd ascd, IUddbNetService urb)
        {
            IconName = "gesture_tap";
            DisplayName = "Ручное";
            ActivateItem(new BlockPowerViewModel(ascd.Driver));
            ActivateItem(new Expert.IlsIndicatorViewModel(ascd.Driver, urb));
            ActivateItem(new VorIndicatorViewModel(ascd.Driver, urb));
            ActivateItem(new IlsOutputSelectorViewModel(ascd.Driver, urb));
            ActivateItem(new VorOutputSelectorViewModel(ascd.Driver, urb));
            ActivateItem(new CommutationViewModel(ascd.Driver, urb));
            ActivateItem(new ILS.IlsPacketsSendReceivWidgetViewModel(ascd.Driver, urb));
            ActivateItem(new VOR.VorPacketsSendReceivWidgetViewModel(ascd.Driver, urb));
            ActivateItem(new PacketSendWidgetViewModel(ascd.Driver, urb));
            ActivateItem(new BlockCommandWidgetViewModel(ascd.Driver, urb));
            ActivateItem(new SelfControlViewModel(ascd.Driver, urb));
            ActivateItem(new PacketTraceWidgetViewModel(ascd.Driver));
            _onBlockCn = ascd.BlocksConnected.Subscribe(a =>
            {
                UpdateWidgetVisible(a);
                UpdateStatusMessage(a);
            });
            // Applies the value present at construction, so widgets and status are set before the
            // first change arrives.
            UpdateWidgetVisible(ascd.BlocksConnected.Value);
            UpdateStatusMessage(ascd.BlocksConnected.Value);
        }

        private void UpdateWidgetVisible(EConnectedBlocksEnum block)
        {
            // Widgets that do not implement IUpdatable<EConnectedBlocksEnum> are skipped.
            foreach (var widget in Items.Select(a => a as IUpdatable<EConnectedBlocksEnum>).IgnoreNulls())
            {
                widget.Update(block);
            }
        }

        private void UpdateStatusMessage(EConnectedBlocksEnum block)
        {
            switch (block)
            {
                case EConnectedBlocksEnum.None:
                    StatusBarMessage = $"Device: No connected";
                    break;
                // Either single block gives the same message.
                case EConnectedBlocksEnum.First:
                case EConnectedBlocksEnum.Second:
                    StatusBarMessage = $"Device: Connected";
                    break;
                case EConnectedBlocksEnum.Both:
                    StatusBarMessage = $"Device: Connected. Both blocks are connected";
                    break;
                case EConnectedBlocksEnum.Error:
                    StatusBarMessage = $"Device: Connected. No connected blocks";
                    break;
                default:
                    // Any value outside the five cases throws, so a new enum member needs its own
                    // case here.
                    throw new ArgumentOutOfRangeException(nameof(block), block, null);
            }
        }

        protected override void OnDeactivate(bool close)
        {
            // Disposes only on a real close; a plain deactivation keeps the subscription, so
            // widgets stay current when the panel is shown again.
            if (close)
            {
                _onBlockCn?.Dispose();
            }
            base.OnDeactivate(close);
        }

    }
}

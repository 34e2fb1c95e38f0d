/*
 * Builds a conductor that holds three tabs: history, trace and export. Each tab is created and
 * activated in the constructor. Init then gives the same device object to each tab and awaits each
 * tab's initialisation in turn. Dispose passes disposal on to the trace and export tabs.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Caliburn.Micro;
using Net.Services.DmV4;
using ElbeBex.Core;
using ElbeBex.Core.Extentions;
using ElbeBex.View;

namespace ElbeBex.DmRcu
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class BottomTabPanelViewModel : ConductorActiveWithEvents<IScreen>, IDisposable
    {
        [ImportingConstructor]
        public BottomTabPanelViewModel(IAuthService auth)
        {
            ActivateItem(History = IoC.Get<HistoryViewModel>());
            ActivateItem(Trace = IoC.Get<TraceViewModel>());
            // ExportPanel is already non-null here, because its property initializer runs before
            // the constructor body.
            ActivateItem(ExportPanel);
        }

        public HistoryViewModel History { get; set; }
        public TraceViewModel Trace { get; set; }
        public ExportPanelViewModel ExportPanel { get; set; } = new ExportPanelViewModel();

        public async Task Init(IDmV4 dm)
        {
            if (History != null)
                await History.Init(dm);
            if (Trace != null)
                await Trace.Init(dm);
            if (ExportPanel != null)
                await ExportPanel.Init(dm.IP);
        }

        public void Dispose()
        {
            Trace?.Dispose();
            ExportPanel?.Dispose();
        }
    }
}

/*
 * Conductor for the script detail panels: a common panel and a details panel. Update shows a
 * chosen script in every panel and reloads its progress log.
 */
using System;
using System.Reactive;
using System.Reactive.Subjects;
using System.Windows;
using ElbeBex.Core;
using ElbeBex.View;
using ElbeBex.Mds.Wizard;
using Caliburn.Micro;
using CommonKit;
using System.Collections.Generic;
using IScreen = Caliburn.Micro.IScreen;
using Net.Services;

namespace ElbeBex.Mds.Wizard
{
    public class ScriptInfoViewModel : Conductor<IScriptInfoPanel>.Collection.OneActive, IDisposable
    {
        public LogViewerViewModel LogViewer { get; } = new LogViewerViewModel() { DisplayName = "Процесс выполнения" };

        public ScriptInfoViewModel(IEnumerable<IScriptDetailViewModel>  details)
        {
            DisplayName = "";
            ActivateItem(new CommonPanelViewModel());
            ActivateItem(new ScriptDetailsPanelViewModel(details));
        }

        public void Update(IScriptViewModel script)
        {
            DisplayName = script.DisplayName;
            Items.ForEach(a => a.Update(script));

            // The log is cleared before it is refilled, so messages from a previously shown script
            // do not mix in.
            LogViewer.Clear();
            script.ProgressMessages.ForEach(a => LogViewer.AddMessage(a));
        }

        public void Dispose()
        {
            // Disposes each panel; null entries are skipped.
            Items.ForEach(a => a?.Dispose());
        }
    }
}

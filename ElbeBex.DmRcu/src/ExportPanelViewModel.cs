/*
 * Turns each export description passed to Init into an ExportViewModel and activates it as a child
 * tab. Disposing the panel disposes every child it still holds.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Net.Services.DmV4;
using ElbeBex.Core.Extentions;
using ElbeBex.View;

namespace ElbeBex.DmRcu
{
    public class ExportPanelViewModel : ConductorActiveWithEvents<ExportViewModel>, IDisposable
    {
        public ExportPanelViewModel()
        {
            DisplayName = "Экспорт";
        }

        /// <summary>
        /// Completes synchronously. An empty list adds no tabs, and each call adds more tabs
        /// without removing earlier ones.
        /// </summary>
        public Task Init(IReadOnlyList<Dm734Export> dmIp)
        {
            foreach (var exportInfo in dmIp)
            {
                var exportViewModel = new ExportViewModel(exportInfo);

                ActivateItem(exportViewModel);
            }


            return Task.CompletedTask;
        }

        public void Dispose()
        {
            Items.ForEach(a => { a?.Dispose(); });
        }
    }
}

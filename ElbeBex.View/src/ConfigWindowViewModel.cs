/*
 * Exported for MEF composition, this conductor keeps all of its WidgetViewModel children active at
 * once and takes the window manager from the container.
 */
using System;
using System.ComponentModel.Composition;
using Caliburn.Micro;

namespace ElbeBex.View
{
    [Export]
    public class ConfigWindowViewModel : Conductor<WidgetViewModel>.Collection.AllActive
    {
        private readonly IWindowManager _windowManager;
        [ImportingConstructor]
        public ConfigWindowViewModel(IWindowManager windowManager)
        {
            _windowManager = windowManager;
        }
        public bool HasChanges { get; set; }
        public bool IsProcessing{ get; set; }
        public string SubjectName{ get; set; }
        public bool CanCreateNew { get; set; }
        public void CreateNew()
        {
        }
        public bool CanOpen{ get; set; }
        public void Open()
        {
        }
        public bool CanSave { get; set; }
        public void Save()
        {
        }
        public bool CanSaveAs { get; set; }
        public void SaveAs()
        {
        }
        public bool CanPrint { get; set; }
        public void Print()
        {
        }
        /// <summary>
        /// BackToShell runs before the base close check, so it happens even if closing is then
        /// refused.
        /// </summary>
        public override void CanClose(Action<bool> callback)
        {
            _windowManager.BackToShell();
           base.CanClose(callback);
        }
    }
    public class WidgetViewModel: Screen
    {
        public string GroupName { get; set;}
        /// <summary>
        /// Accepts every text, so no widget is filtered out.
        /// </summary>
        public bool Filter(string text)
        {
            return true;
        }
    }
}

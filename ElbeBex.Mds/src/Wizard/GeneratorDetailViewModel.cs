/*
 * Shows the generator settings for a script that needs a generator. Update drops the subscription
 * to the previous script and decides visibility from the new one. A visible widget subscribes
 * itself as an observer of the script, so each GeneratorPack the script pushes reaches the
 * generator viewer through OnNext. A hidden widget restores the viewer's default settings instead.
 * Errors and completion from the script are ignored, and Dispose ends the last subscription.
 */
using System;
using System.ComponentModel.Composition;
using System.Reactive.Subjects;
using System.Windows;
using Caliburn.Micro;

namespace ElbeBex.Mds.Wizard
{
    /// <summary>
    /// Модель представления состояния генератора
    /// </summary>
    [Export(typeof(IScriptDetailViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class GeneratorDetailViewModel : WidgetViewModel, IScriptDetailViewModel, IObserver<GeneratorPack>
    {
        // -------------------------- FIELDS --------------------------

        private string _description;
        /// <summary>
        /// Subscription to the script currently shown; it is replaced on each Update and ended on
        /// Dispose.
        /// </summary>
        private IDisposable _lastSubscription;

        // -------------------------- PROPERTIES --------------------------

        #region Generator
        /// <summary>
        /// Получает модель представления настроек генератора
        /// </summary>
        /// <returns>модель представления настроек генератора</returns>
        public GeneratorViewerViewModel Generator { get; set; }
        #endregion

        public ScriptDetailGroup DetailGroup { get; }

        public int OrderNumber { get; }

        #region Icon
        public object Icon { get; }
        #endregion

        #region Description
        public string Description
        {
            get => _description;
            set
            {
                if (value == _description) return;
                _description = value;
                NotifyOfPropertyChange(() => Description);
            }
        }
        #endregion

        // -------------------------- CONSTRUCTORS --------------------------

        [ImportingConstructor]
        public GeneratorDetailViewModel()
        {
            ImageResourceLoader.EnsureImageLoaded();
            Generator = new GeneratorViewerViewModel { DisplayName = null };
            DetailGroup = ScriptDetailGroup.OptionalEquipment;
            OrderNumber = 0;
            Width = 4;
            Icon = "";
            DisplayName = "Генератор";
        }

        public void Update(IScript script)
        {
            // Disposing first means at most one script drives the generator viewer at a time, even
            // when the new script needs no generator.
            _lastSubscription?.Dispose();
            IsVisible = CheckScript(script);
            if (IsVisible)
            {
                _lastSubscription = script.Subscribe(this);
            }
            else
            {
                // A hidden widget is reset rather than left showing settings from the previous
                // script.
                Generator.SetDefaultSettings();
            }
        }

        private bool CheckScript(IScript script)
        {
            return script.IsNeedGenerator;
        }

        public void OnNext(GeneratorPack value)
        {
            Generator.Update(value);
        }

        /// <summary>
        /// Errors from the script are swallowed here and do not reach the generator viewer.
        /// </summary>
        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
        }

        public override void Dispose()
        {
            _lastSubscription?.Dispose();
            base.Dispose();
        }
    }
}

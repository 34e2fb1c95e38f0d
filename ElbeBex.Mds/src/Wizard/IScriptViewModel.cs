/*
 * Contract for the view model that wraps one IScript. It exposes the script's result, description,
 * timing text and dependency names, a bindable log of progress messages, and selection,
 * availability and progress flags, and it runs the script through RunScript with a cancellation
 * token and an optional progress callback.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;


namespace ElbeBex.Mds.Wizard
{
    public interface IScriptViewModel: IScreen, IHaveDisplayName, IActivate, IDeactivate, IGuardClose, IClose, INotifyPropertyChangedEx
    {
        IScript Script { get; }

        #region Скриптовый прогресс
        ScriptResult Result { get; }
        string    Description      { get; }
        /// <summary>
        /// EstimatedTime is a TimeSpan, while the elapsed, start and stop times are already
        /// formatted as strings.
        /// </summary>
        System.TimeSpan  EstimatedTime    { get; }
        string    ElapsedTime      { get; }
        string    StartTime        { get; }
        string    StopTime         { get; }
        IEnumerable<string> Dependencies { get; }
        int       SortValue        { get; }
        BindableCollection<LogEntryViewModel> ProgressMessages      { get; }
        #endregion

        bool IsSelected            { get; set; }
        bool IsAvailable           { get; }
        bool IsInProgress          { get; }
        bool IsDefaults            { get; }
        BindableCollection<string> UnAvailabilityReasons { get; set; }
        Task RunScript(CancellationToken cancel, ProgressCallback progress = null);

        void Reset();
        
    }
}

using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using ElbeBex.Core.Profiles;

namespace ElbeBex.RcuV2
{
    /// <summary>
    /// A widget keeps its state in a profile.
    /// </summary>
    public interface ISupportProfiles
    {
        void Load(IProfile profile);

        void Save(IProfile profile);
    }

    /// <summary>
    /// A grid row whose cells are selected column by column.
    /// </summary>
    public interface ISupportSelection
    {
        void Select(ExtendedGridColumnWithCell column);

        void Deselect(ExtendedGridColumnWithCell column);
    }

    /// <summary>
    /// One panel of a beacon window: initialised once the driver is open, shown or hidden by the
    /// user, highlighted when chosen, with its own menu and its state in the profiles.
    /// </summary>
    public interface IWidget : IScreen, ISupportProfiles, IDisposable
    {
        bool IsVisible { get; set; }

        IObservableCollection<MenuItem> Menu { get; }

        Task<bool> Init(CancellationToken cancelToken);

        bool IsInit { get; }

        bool IsHighlighted { get; }

        void GetHighlight();

        void LostHighlight();
    }

    /// <summary>
    /// State of an automatic gain calibration.
    /// </summary>
    public enum AutoConfGainStatus
    {
        InProgress,
        Done,
        Error,
        ErrorAfterCalibration
    }

    /// <summary>
    /// Link quality shown by the window: the share of requests the device answers.
    /// </summary>
    public enum NetworkStrengthEnum
    {
        Persent0,
        Persent30,
        Persent50,
        Persent70,
        Persent100
    }

    /// <summary>
    /// Published when the FFM configuration was written, so the widgets of the same device reread it.
    /// </summary>
    public class FfmConfigChangedEvent
    {
        public string DevicePath { get; set; }
    }
}

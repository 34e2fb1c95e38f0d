using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using TELSAVEL.DM.DMS;
using Net.Services.DmV4;

namespace ElbeBex.DmRcu
{
    /// <summary>The state a tile, cause or value is shown with (as the StateEnum of ElbeBex.RcuV2 and ElbeBex.Mds).</summary>
    public enum StateEnum
    {
        Unknown,
        Error,
        Warning,
        Normal,
        None
    }

    /// <summary>A filter learns values from messages and produces a predicate for the list (as ElbeBex.TraceViewer's IFilter).</summary>
    public interface IFilter
    {
        void OnMessage(TraceEventViewModel info);

        Func<TraceEventViewModel, bool> GenerateFilter();
    }

    /// <summary>A trace filter panel: learns values from the shown records and narrows the server's query.</summary>
    public interface IRequestCustomizer
    {
        void OnMessage(TraceEventViewModel info);

        void Customize(TraceQuery query);
    }

    /// <summary>One checked value of a beacon: whose it is, its status, and whether it still applies.</summary>
    public interface IProblem
    {
        string OwnerName { get; }

        Dm734Status Status { get; }

        bool IsNotRelevant { get; }
    }

    /// <summary>Takes a new state.</summary>
    public interface IUpdatable<in T>
    {
        void Update(T value);
    }

    /// <summary>A place the window can navigate to.</summary>
    public interface ITransferable
    {
        bool CanGoToMe { get; }

        void GoToMe();
    }

    /// <summary>A tile that loads its content once it is shown.</summary>
    public interface IWidget : IDisposable
    {
        Task<bool> Init(CancellationToken cancelToken);

        bool IsInit { get; set; }

        bool IsVisible { get; set; }
    }

    /// <summary>Content shown in a tile.</summary>
    public interface ITileContent
    {
        bool IsEnabled { get; set; }
    }

    /// <summary>The status bar's text.</summary>
    public class StatusMessageViewModel : Screen
    {
        private string _value;

        public string Value
        {
            get => _value;
            set
            {
                _value = value;
                NotifyOfPropertyChange(() => Value);
            }
        }
    }
}

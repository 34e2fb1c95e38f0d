/*
 * Plain message classes passed between view models. Each one stores its constructor arguments in
 * get-only properties, so a message does not change after it is built. Tiles and the problem
 * history raise these messages through Buble, and tiles react to some of them through Hanlde
 * overloads.
 */
namespace ElbeBex.DmRcu
{
    using System.Net.Sockets;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using Caliburn.Micro;
    using Net;
    using ElbeBex.Core;
    using ElbeBex.View;

    /// <summary>
    /// Raised by ProblemHistoryViewModel.GoToTile only for a non-empty Id. Each TileViewModel that
    /// handles it compares the Id with its own and navigates to itself on a match.
    /// </summary>
    public class GoToTileByIdEvent
    {
        public GoToTileByIdEvent(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }

    /// <summary>
    /// TileViewModel's handler reads only New, and takes its LayerName as the current layer.
    /// </summary>
    public class RootTileHasChangedEvent
    {
        public TileViewModel Old { get; }
        public TileViewModel New { get; }

        public RootTileHasChangedEvent(TileViewModel old, TileViewModel @new)
        {
            Old = old;
            New = @new;
        }
    }

    public class GoToCause
    {
        public CauseViewModel Cause { get; }

        public GoToCause(CauseViewModel cause)
        {
            Cause = cause;
        }
    }

    public class GoToTileEvent
    {
        public TileViewModel Tile { get; }

        public GoToTileEvent(TileViewModel tile)
        {
            Tile = tile;
        }
    }

    public class ManualRefreshEvent
    {
        public ManualRefreshEvent()
        {
        }
    }

    public class OnPoolTimerChangedEvent
    {
        public float NewPoolTime { get; }

        public string NewPoolSpeedDisplayName { get; }

        public OnPoolTimerChangedEvent(float newPoolTime, string newPoolSpeedDisplayName)
        {
            NewPoolTime = newPoolTime;
            NewPoolSpeedDisplayName = newPoolSpeedDisplayName;
        }
    }

    /// <summary>
    /// TileViewModel.GoToMe raises SelectMeTileEvent and then GoToTileEvent, in that order.
    /// </summary>
    public class SelectMeTileEvent
    {
        public TileViewModel Tile { get; }

        public SelectMeTileEvent(TileViewModel tile)
        {
            Tile = tile;
        }
    }

    public class SelectThisTileEvent
    {
        public TileViewModel Tile { get; }

        public SelectThisTileEvent(TileViewModel tile)
        {
            Tile = tile;
        }
    }

    public class SpeedUpPoolTimeEvent
    {
        public SpeedUpPoolTimeEvent()
        {
        }
    }

    public class TileMyStateChangedEvent
    {
        public TileViewModel Tile { get; }

        public StateEnum PrevState { get; }

        public TileMyStateChangedEvent(TileViewModel tile, StateEnum prevState)
        {
            Tile = tile;
            PrevState = prevState;
        }
    }

    /// <summary>
    /// Raised by the TileViewModel.State setter after the new state is stored, so Tile.State
    /// already holds the new value and PrevState holds the one it replaced.
    /// </summary>
    public class TileStateChangedEvent
    {
        public TileViewModel Tile { get; }

        public StateEnum PrevState { get; }

        public TileStateChangedEvent(TileViewModel tile, StateEnum prevState)
        {
            Tile = tile;
            PrevState = prevState;
        }
    }
}

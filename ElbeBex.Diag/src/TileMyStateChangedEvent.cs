/*
 * Two event messages: one carries a tile and the state it had before a change, and one is built
 * from a CauseInstance and carries its full type name, its state converted to StateEnum, and its
 * disabled flag.
 */
using System;
using Tormeno.Net.Service.Diag;

namespace ElbeBex.Diag
{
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

    public class UpdateDiagTileStateEvent
    {
        public UpdateDiagTileStateEvent(CauseInstance cause)
        {
            FullName = cause.Type.FullName;
            // Each eCauseState maps to the StateEnum member of the same name. Any other value
            // throws, so the event is never built with a state that was not mapped.
            switch (cause.State)
            {
                case eCauseState.Ok:
                    State = StateEnum.Ok;
                    break;
                case eCauseState.Warning:
                    State = StateEnum.Warning;
                    break;
                case eCauseState.Alarm:
                    State = StateEnum.Alarm;
                    break;
                case eCauseState.Unknown:
                    State = StateEnum.Unknown;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }


            IsDisabled = cause.Disabled;
        }

        public string FullName { get; }
        public StateEnum State { get; }
        public bool IsDisabled { get; }
    }
}

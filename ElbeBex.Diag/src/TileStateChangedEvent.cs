namespace ElbeBex.Diag
{
    /// <summary> Событие смены состояния у блока. </summary>
    public class TileStateChangedEvent
    {
        /// <summary> Возвращает вид устройства, чье состояние изменилось. </summary> 
        public TileViewModel Tile { get; }
        /// <summary> Возвращает предыдущее состояние блока. </summary>
        public StateEnum PrevState { get; }

        /// <summary> Инициализирует новый экземпляр класса <see cref="TileStateChangedEvent"/> с указанными параметрами.</summary>
        /// <param name="tile">Вид устройства, чье состояние изменилось.</param>
        /// <param name="prevState">Предыдущее состояние блока.</param>
        public TileStateChangedEvent(TileViewModel tile, StateEnum prevState)
        {
            // Tile holds the current state, while PrevState keeps the state before the change, so
            // a history entry can show both.
            Tile = tile;
            PrevState = prevState;
        }
    }
}

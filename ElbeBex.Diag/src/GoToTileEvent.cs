namespace ElbeBex.Diag
{
    /// <summary> Событие перехода к вкладке устройства. Src города </summary>
    public class GoToTileEvent
    {
        /// <summary>
        /// Возвращает вид устройства на вкладке.
        /// </summary>
        public TileViewModel Tile { get; }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="GoToTileEvent"/> с указанным видом устройства.
        /// </summary>
        /// <param name="tile"></param>
        public GoToTileEvent(TileViewModel tile)
        {
            // Keeps the tile to switch to; the event does not change it.
            Tile = tile;
        }
    }
}

namespace ElbeBex.Diag
{
    /// <summary> Событее выбора устройства. Src причины проблем</summary>
    public class SelectMeTileEvent
    {
        /// <summary> Вид устройства. </summary>
        public TileViewModel Tile { get; }

        /// <summary> Инициализирует новый экземпляр класса <see cref="SelectMeTileEvent"/> с указанным видом устройства. </summary>
        /// <param name="tile">Вид устройства.</param>
        public SelectMeTileEvent(TileViewModel tile)
        {
            // Bubbled from the history view when the user clicks a device tile.
            Tile = tile;
        }
    }
}

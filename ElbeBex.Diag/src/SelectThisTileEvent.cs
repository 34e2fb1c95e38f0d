namespace ElbeBex.Diag
{
    /// <summary>
    /// Событие выбора плитки устройства на карте устройств.
    /// </summary>
    public class SelectThisTileEvent
    {
        /// <summary>
        /// Возвращает вид устройства.
        /// </summary>
        public TileViewModel Tile { get; }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="SelectThisTileEvent"/> с указанным видом устройства.
        /// </summary>
        /// <param name="tile">Вид устройства.</param>
        public SelectThisTileEvent(TileViewModel tile)
        {
            // Carries the tile that should be selected on the device map.
            Tile = tile;
        }
    }
}

namespace ElbeBex.Diag
{

    /// <summary> Смена текущего устройства на карте устройств. </summary>
    public class CurrentTileChangedEvent
    {
        /// <summary>
        /// Возвращает старое значение вида устройства.
        /// </summary>
        public TileViewModel Old { get; }

        /// <summary>
        /// Возвращает новое значение вида устройства.
        /// </summary>
        public TileViewModel New { get; }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="CurrentTileChangedEvent"/> с указанными параметрами.
        /// </summary>
        /// <param name="old">Старый вид устройства.</param>
        /// <param name="new">Новый вид устройства.</param>
        public CurrentTileChangedEvent(TileViewModel old, TileViewModel @new)
        {
            // Either tile may be null, for example when there was no previous device or when the
            // current device is cleared.
            Old = old;
            New = @new;
        }
    }
}

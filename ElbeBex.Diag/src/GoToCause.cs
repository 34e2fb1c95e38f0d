namespace ElbeBex.Diag
{
    /// <summary> Вызов перехода к причине. </summary>
    public class GoToCause
    {
        /// <summary> Возвращает причину. </summary>
        public CauseViewModel Cause => _cause;

        /// <summary> Инициализирует новый экземпляр класса <see cref="GoToCause"/> c указанной причиной. </summary>
        /// <param name="cause">Причина диагностики.</param>
        public GoToCause(CauseViewModel cause)
        {
            _cause = cause;
        }
        /// <summary>
        /// Set only in the constructor, so the cause cannot be replaced once the event exists.
        /// </summary>
        private readonly CauseViewModel _cause;
    }
}

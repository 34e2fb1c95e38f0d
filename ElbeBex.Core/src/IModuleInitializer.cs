namespace ElbeBex.Core
{
    /// <summary>
    /// Интерфейс инициализатора модуля
    /// </summary>
    public interface IModuleInitializer
    {
        /// <summary>
        /// Метод инициализации модуля
        /// </summary>
        void Initialize();
    }
}

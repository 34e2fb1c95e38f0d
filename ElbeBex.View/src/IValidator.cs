namespace ElbeBex.View
{
    /// <summary>
    /// Интерфейс для проверяющих свойств классов представлений.
    /// </summary>
    public interface IValidator
    {
        /// <summary>
        /// Проверяет объект
        /// </summary>
        /// <param name="value">Проверяемый объект</param>
        /// <returns>Сообщение об ошибке или пустая строка</returns>
        string IsValid(object value);
    }
}

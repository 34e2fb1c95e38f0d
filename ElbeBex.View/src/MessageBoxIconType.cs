namespace ElbeBex.View
{
    /// <summary>
    /// Тип иконки, отображаемой в окне сообщения.
    /// </summary>
    public enum MessageBoxIconType
    {
        ///<summary>Информация</summary>
        Info,
        ///<summary>Предупреждение</summary>
        Warning,
        ///<summary>Ошибка</summary>
        Error,
        ///<summary>Вопрос</summary>
        Question
    }
}

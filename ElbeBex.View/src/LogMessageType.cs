namespace ElbeBex.View
{
    /// <summary>
    /// Тип сообщения
    /// </summary>
    public enum LogMessageType
    {
        ///<summary>Информация</summary>
        Info,

        ///<summary>Предупреждение</summary>
        Warning,

        ///<summary>Сообщение об ошибке</summary>
        Error
    }
}

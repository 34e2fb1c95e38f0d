namespace ElbeBex.Rdf.RdfV5
{
    /// <summary>
    /// Numeric values are fixed explicitly, so renumbering members changes what stored or
    /// transmitted codes mean.
    /// </summary>
    public enum EAlarmStateEnum
    {
        EasNorm = 0, // Норма
        EasWarning = 1, // Тревога
        EasAlarm = 2 // Авария
    };

    public enum EUrbMuDuEnum
    {
        EmdMu = 0, // Режим работы «МУ»
        EmdDu = 1 // Режим работы «ДУ»
    };

    public enum ESwitchStateEnum
    {
        EssOff = 0,
        EssOn = 1
    };

    /// <summary>
    /// Values are implicit: NotRunning is 0, Running is 1.
    /// </summary>
    public enum SelfControlStateEnum { NotRunning, Running };
}

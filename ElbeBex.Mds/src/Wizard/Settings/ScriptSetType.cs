namespace ElbeBex.Mds.Wizard.Settings
{
    /// <summary>
    /// Внешние настройки скриптов. Они могут быть одинаковы для многих скриптов. 
    /// </summary>
    public enum ScriptSetType
    {
        /// <summary>
        /// Groups scripts that share one set of outside settings.
        /// </summary>
        Vor,        // настройки которые испольуются в проверяемых скриптах 
        Ils         // --//--
    }
}

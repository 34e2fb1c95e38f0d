
/*
 * Maps each ScriptResult to a Russian display label. Passed gets the mixed-case "Норма". Any value
 * outside the listed cases falls back to a mixed-case "Неизвестно", distinct from the upper-case
 * label for Unknown.
 */
namespace ElbeBex.Mds
{
    public static class ScriptResultHalper
    {
        public static string GetDisplayName(this ScriptResult result)
        {
            switch (result)
            {
                case ScriptResult.Unknown:
                    return "НЕИЗВЕСТНО";
                case ScriptResult.Passed:
                    return "Норма";
                case ScriptResult.Failed:
                    return "АВАРИЯ";
                case ScriptResult.Degradation:
                    return "УХУДШЕНИЕ";
                case ScriptResult.Error:
                    return "ОШИБКА";
                default:
                    return "Неизвестно";
            }
        }
    }
}

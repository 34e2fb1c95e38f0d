/*
 * Message carrying the script whose selection changed, handled by ScriptListViewModel.
 */
namespace ElbeBex.Mds.Wizard
{
    public class SelectedScriptEvent
    {
        public SelectedScriptEvent(IScriptViewModel script)
        {
            Script = script;
        }

        public IScriptViewModel Script { get; }
    }
}

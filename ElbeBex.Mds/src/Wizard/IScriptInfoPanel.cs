/*
 * Contract for a named, disposable panel with an order number that is updated from a script view
 * model.
 */
using Caliburn.Micro;

namespace ElbeBex.Mds.Wizard
{
    public interface IScriptInfoPanel: IHaveDisplayName, System.IDisposable
    {
        int OrderNumber { get; }
        void Update(IScriptViewModel script);
    }
}

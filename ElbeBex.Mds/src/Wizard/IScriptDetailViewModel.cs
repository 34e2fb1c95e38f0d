/*
 * Contract for a script detail entry with a group, icon, description, order number and visibility
 * flag, refreshed from an IScript by Update.
 */
using Caliburn.Micro;

namespace ElbeBex.Mds.Wizard
{
    public enum ScriptDetailGroup
    {
        OptionalEquipment,
        Dependencies
    }

    
    public interface IScriptDetailViewModel: INotifyPropertyChangedEx, IHaveDisplayName, System.IDisposable
    {
        ScriptDetailGroup DetailGroup { get; }

        object Icon         { get; }
        string Description  { get; }
        int    OrderNumber  { get; }

        bool IsVisible      { get; set; }
        void Update(IScript script);

    }
}

using Caliburn.Micro;

namespace ElbeBex.Gspn1Rcu
{
    /// <summary>
    /// A tab page of the tab host: a screen the host activates and deactivates.
    /// </summary>
    public interface IViewModelBase : IScreen
    {
    }
}

namespace ElbeBex.View
{
    using Caliburn.Micro;

    /// <summary>
    /// Содержимое главного окна (браузер устройств).
    /// </summary>
    public interface IShellViewModel : IScreen
    {
    }
}

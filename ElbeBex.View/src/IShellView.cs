namespace ElbeBex.View
{
    using Caliburn.Micro;

    /// <summary>
    /// Главное окно приложения (корневой view-model, который показывает загрузчик).
    /// </summary>
    public interface IShellView : IScreen
    {
    }
}

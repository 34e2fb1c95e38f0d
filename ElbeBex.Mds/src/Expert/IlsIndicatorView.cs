using System.Windows.Media.Effects;

// ReSharper disable once CheckNamespace
namespace ElbeBex.Mds.Expert
{
    /// <summary>Представление для индикатора ILS</summary>
    // ReSharper disable once UnusedMember.Global
    public class IlsIndicatorView : WidgetView
    {
        /// <summary>Инициализирует новый экземпляр класса <see cref="IlsIndicatorView" />.</summary>
        public IlsIndicatorView() { }
    }
}

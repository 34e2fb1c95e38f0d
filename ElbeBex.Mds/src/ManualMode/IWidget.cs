/*
 * Contracts for manual-mode widgets: IActivatable is a bare activate/deactivate pair, and IWidget
 * combines the Caliburn.Micro screen lifecycle with a visibility flag and observable,
 * initialization, and highlighting.
 */
using System;
using System.CodeDom;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;

namespace ElbeBex.Mds.ManualMode
{
    public interface IActivatable
    {
        void Activate();
        void Deactivate();
    }

    /// <summary>
    /// Init is declared again here with the same signature as in IInitable, so a single public Init
    /// method in an implementing class satisfies both.
    /// </summary>
    public interface IWidget: IScreen, IHaveDisplayName, IActivate, IDeactivate, IGuardClose, IClose, INotifyPropertyChangedEx, IDisposable, IInitable
    {
        /// <summary>
        /// Устанавливает флаг видимости и сообщает провайдерам.
        /// </summary>
        bool IsVisible       {get; set;}
        IObservableValue<bool> OnVisible { get; }
        #region IInitable
        /// <summary>
        /// Прозодит начальную инициализацию виджета по желанию пользователя.
        /// </summary>
        /// <returns></returns>
        Task<bool> Init(CancellationToken cancelToken);

        bool IsInit { get; }

        #endregion

        #region Highlight

        bool IsHighlighted { get; set; }

        void GetHighlight();

        void LostHighlight();

        #endregion
    }
}

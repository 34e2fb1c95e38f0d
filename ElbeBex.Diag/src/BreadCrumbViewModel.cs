using System;
using Caliburn.Micro;

namespace ElbeBex.Diag
{
    /// <summary> Вкладка в поле хлебных крошек. </summary>
    public class BreadCrumbViewModel : Screen
    {
        /// <summary> Инициализирует новый экземпляр класса <see cref="BreadCrumbViewModel"/>. </summary>        
        public BreadCrumbViewModel(Action callback)
        {
            // The callback may be null, in which case Click does nothing.
            _callback = callback;
        }

        /// <summary> Вызывает переход к вкладке. </summary>
        public void Click()
        {
            _callback?.Invoke();
        }

        private readonly Action _callback;
    }
}

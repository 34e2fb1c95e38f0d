using System;

namespace Tormeno.Net.Gears
{
    /// <summary>
    /// Класс-реализация состояния слоя
    /// </summary>
    public class LinkStatus : iLinkTracker, iLinkState
    {
        eLinkState state;
        public LinkStatus()
        {
            this.state = eLinkState.Offline;
            this.FailCounter = 0;

            // With the defaults, a single failure moves the link to Degradation and a third
            // consecutive failure moves it to Offline.
            OfflineThresold = 3;
            DegradationThresold = 1;
        }

        /// <summary>
        /// Количество ошибок подряд, после которых уровень становится Offline
        /// </summary>
        public int OfflineThresold { get; set; }
        /// <summary>
        /// Количество ошибок подряд, после которых уровень уходит в состояние Degradation
        /// </summary>
        public int DegradationThresold { get; set; }
        /// <summary>
        /// Число не подтвержденных запросов подряд
        /// </summary>
        public int FailCounter { get; set; }
        /// <summary>
        /// Вызывается при смене состояния
        /// </summary>
        public event Action<iLinkTracker> onStateChanged;


        /// <summary>
        /// Текущий статус
        /// </summary>
        public eLinkState State
        {
            get { return state; }
            set
            {
                // Setting the same state again raises no event, so listeners only see actual
                // transitions.
                if (state == value)
                    return;
                state = value;
                if (onStateChanged != null)
                    onStateChanged(this);
            }
        }

        /// <summary>
        /// Сообщение об успешной передаче запроса
        /// </summary>
        public void ok()
        {
            FailCounter = 0;
            State = eLinkState.Online;
        }

        /// <summary>
        /// Сообщение об неуспешной передаче запроса
        /// </summary>
        public void fail()
        {
            FailCounter++;
            // If DegradationThresold is set to 0 or below, even the first failure skips Online.
            if (FailCounter < DegradationThresold)
                State = eLinkState.Online;
            else if (FailCounter < OfflineThresold)
                State = eLinkState.Degradation;
            else
                State = eLinkState.Offline;
            // The plain failure clears any previously stored error code.
            LastError = null;
        }

        /// <summary>
        /// Сообщение об неуспешной передаче запроса
        /// </summary>
        public void fail(ResultCode rc)
        {
            FailCounter++;
            if (FailCounter < DegradationThresold)
                State = eLinkState.Online;
            else if (FailCounter < OfflineThresold)
                State = eLinkState.Degradation;
            else
                State = eLinkState.Offline;
            LastError = rc;
        }

        /// <summary>
        /// Сброс в исходное состояние
        /// </summary>
        public void reset()
        {
            // FailCounter is reset after State is set, so handlers of onStateChanged still see the
            // old count.
            State = eLinkState.Offline;
            FailCounter = 0;
        }

        /// <summary>
        /// Последний код ошибки, вызвавший фейл
        /// </summary>
        public ResultCode LastError { get; private set; }
    }
}

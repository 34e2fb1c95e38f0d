using System;
using Tormeno.Net;
using Tormeno.Net.Libs;

namespace TELSAVEL.Net.Services.Probe.Lib
{
    public class AutoupdatedValue<T> : iAutoupdatedValue<T>, iCachedValue<T>, iSyncObject
    {
        /// <summary>
        /// Ticks are counted, not milliseconds: tick() ignores dt and adds one, so lifetime and
        /// refresh are in tick units. With lifetime 60000 and no refresh time, refresh becomes
        /// 59999, one tick before the value goes stale.
        /// </summary>
        public AutoupdatedValue(Action<AutoupdatedValue<T>> updater, int value_lifetime_ms = 60000,
            int refresh_time_ms = 0)
        {
            this.updater   = updater;
            RefreshTime    = refresh_time_ms;
            ValueValidTime = value_lifetime_ms;

            // если не указали интервал обновлении, то пусть это 1 мс. до истечения времени жизни значения 
            // т.е. при любом вложенном вызове значение на чтение уже будет обновлено
            if (RefreshTime <= 0)
                RefreshTime = (ValueValidTime > 1) ? ValueValidTime - 1 : RefreshTime;

            wait_update_timer = 0;
            // Starting the cache timer past the lifetime makes Valid false until the first
            // update().
            timer = ValueValidTime + 1;
        }

        /// <summary>
        /// для случаев, где начальное значение может быть задано изначально статически
        /// </summary>
        public AutoupdatedValue(Action<AutoupdatedValue<T>> updater, T init_value,
            int value_lifetime = 60000, int refresh_time = 0)
            : this(updater, value_lifetime, refresh_time)
        {
            // Seeds the value as a successful update, so it is valid at once and the refresh
            // countdown starts from zero.
            update(true, init_value);
        }

        public T Value { get; set; }

        /// <summary>
        /// время последнего обновления 
        /// </summary>
        public DateTime LastUpdateTime { get; private set; }

        /// <summary>
        /// период актуального состояния достигнутого считыванием кеширующего свойства
        /// </summary>
        public int ValueValidTime { get; set; }

        /// <summary>
        /// Кешированное значение является актуальным и не требует обновления
        /// </summary>
        public bool Valid
        {
            get { return timer < ValueValidTime; }
        }

        /// <summary>
        /// Период обновления в мс.
        /// мериться он будет с того момента, когда было считано текущее значение.
        /// Это не таймер а, скорее, однакратный таймаут - после считывания его надо сбросить
        /// </summary>
        public int RefreshTime { get; set; }

        /// <summary>
        /// ручное обновление значения зачать следующий раз
        /// </summary>
        public bool manualRefresh(Action<bool, iAutoupdatedValue<T>> callback = null)
        {
            // уже обновляется - возврат. в этом случае не будет никакого подтверждения
            if (wait_update_timer > 0)
                return false;

            // в данный момент обрабатывается результирующий вызов - возврат. в этом случае 
            // не будет подтверждения
            if (this.callback != null)
                return false;

            if (updater == null)
                return false;

            // The callback is stored before startUpdate because the updater may call update()
            // synchronously, and ack() must find it then.
            this.callback = callback;
            startUpdate();

            return true;
        }

        /// <summary>
        /// обновить значение
        /// </summary>
        /// <param name="ok">флаг успешности</param>
        /// <param name="value"> новое значение</param>
        public void update(bool ok, T value)
        {
            // Clearing both timers ends any pending wait and restarts the refresh countdown, even
            // on failure, so a failed update is not retried until RefreshTime ticks pass.
            wait_update_timer = 0;
            timer = 0;
            if (ok) {
                Value = value;
                LastUpdateTime = Clock.now;

            }
            ack(ok);

        }

        /// <summary>
        /// dt is ignored; each call counts as one unit.
        /// </summary>
        public void tick(int dt)
        {
            timer++;

            // время на обновление истекло, либо...
            if (wait_update_timer > 0) {
                wait_update_timer--;
                if (wait_update_timer > 0)
                    return;
                // Waiting ran out without update(): report failure to a pending callback, then
                // fall through so a new update can start on this same tick.
                ack(false);

            }

            // данные устарели и пора обновить
            if (timer >= RefreshTime)
                startUpdate();
        }

        private void startUpdate()
        {
            if (updater != null) {
                // The wait is 10000 ticks; while it runs, manualRefresh refuses to start another
                // update.
                wait_update_timer = 10000;
                updater(this);
            }
        }

        private void ack(bool result)
        {
            if (callback != null) {
                // The field is cleared before the call so the callback can start a new
                // manualRefresh without being rejected.
                var cb = callback;
                callback = null;
                cb(result, this);
            }
        }

        private Action<bool, iAutoupdatedValue<T>> callback;

        // функция, отвечающая за обновление значения
        private Action<AutoupdatedValue<T>> updater;

        // таймер кеширования
        private int timer;

        // таймер ожидания обновления
        private int wait_update_timer = 0;
    }
}

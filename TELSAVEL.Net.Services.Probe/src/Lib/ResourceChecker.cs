using System;

namespace TELSAVEL.Net.Services.Probe.Lib
{
    public class ResourceChecker
    {
        public ResourceChecker(Action<ResourceChecker> test, int search_time, int check_time, int wait_test_result_time = 1000)
        {
            TestAction = test;
            SearchTimeout = search_time;
            CheckTimeout = check_time;
            WaitTestResultTime = wait_test_result_time;
            // The timer starts 100 ms short of SearchTimeout, so the first search runs about 100
            // ms after ticking begins and not a full period later.
            timer = (SearchTimeout - 100);          // желательно сразу же произвести поиск
        }

        public Action<ResourceChecker> TestAction { get; set; }

        /// <summary>
        /// Период поиска ресурса в мс.
        /// Работает, если этот период больше CheckTimeout
        /// </summary>
        public int SearchTimeout { get; set; }

        /// <summary>
        /// Период проверки ресурса, в мс.
        /// Работает, если этот период больше 0
        /// </summary>
        public int CheckTimeout { get; set; }

        /// <summary>
        /// время, в течении которого мы ждем результат проверки
        /// </summary>
        public int WaitTestResultTime { get; set; }

        public bool Available
        {
            get { return available; }
            private set 
            {
                // The event fires only when the value changes; repeated results with the same
                // value are silent.
                if (available != value) {
                    available = value;
                    if (onAvailabilityChanged != null)
                        onAvailabilityChanged(this);
                }
            }
        }

        public event Action<ResourceChecker> onAvailabilityChanged;

        public int LastTestElapsedTime { get { return timer; } }

        public void refresh()
        {
            startTest();
        }

        public void reset()
        {
            timer = 0;          // сбрасывем таймер чтобы запустить бесконечную проверку
            wait_timer = 0;     // и сбрасываем мгновенно ожидание результата
            Available = false;  // ресурс по умолчанию недоступен
        }

        public void tick(int dt)
        {
            // ждем результата проверки
            if (wait_timer > 0) {
                // The timer stops while a result is awaited. If no result comes, waiting ends and
                // the period restarts, but Available keeps its last value.
                wait_timer -= dt;
                if (wait_timer > 0)
                    return;
            }

            timer += dt;
            // A free resource is checked every CheckTimeout ms, a missing one searched every
            // SearchTimeout ms.
            if (timer > (available ? CheckTimeout : SearchTimeout))
                startTest();
        }

        public void asyncTestResult(bool test_result)
        {
            Available = test_result;
            wait_timer = 0;
        }

        private void startTest()
        {
            wait_timer = WaitTestResultTime;
            timer = 0;
            // Timers are set before the call, so a result delivered synchronously through
            // asyncTestResult is not overwritten.
            TestAction(this);
        }

        private bool available;

        private int timer;
        private int wait_timer;
    }
}

using System;
#if WINFORMS
using System.Windows.Forms;
#endif

namespace Tormeno.Net.Libs {
	// Реальный диспетчер тиков
	public class ManualTicker:iTickDistributor {
		public ManualTicker() {
			Multipler = 5;
		}
		public event TickDelegate PrePreTickEvent;
		public event TickDelegate PreTickEvent;
		public event TickDelegate TickEvent;
		public event TickDelegate PostTickEvent;
		public event TickDelegate PostPostTickEvent;

		public int Multipler { get; set; }

		protected long old_time;

		/// <summary>
		/// Elapsed time is in milliseconds (DateTime ticks / 10000), capped at 1000. If less than 1
		/// ms has passed, nothing is dispatched and 1 is returned.
		/// </summary>
		public int syncTick() {
			long now_time = DateTime.Now.Ticks;
			int dt = (int)((now_time - old_time) / 10000);
			old_time = now_time;
			if (dt < 1) return 1;
			if (dt > 1000) dt = 1000;
			int result = dt;

			// The five events run in a fixed order Multipler times; only the first pass carries dt
			// and the later ones get 0.
			for (int i = 0; i < Multipler; i++) {
				if (PrePreTickEvent != null) PrePreTickEvent(dt);
				if (PreTickEvent != null) PreTickEvent(dt);
				if (TickEvent != null) TickEvent(dt);
				if (PostTickEvent != null) PostTickEvent(dt);
				if (PostPostTickEvent != null) PostPostTickEvent(dt);
				dt = 0;
			}
			return result;
		}
	}

#if WINFORMS
	// Диспетчер тиков на базе сислибовского таймера
	public class AutoTicker: ManualTicker {
		private readonly Timer timer;

		/// <summary>
		/// The timer is started and then set to the enabled value, so with enabled=false no ticks
		/// are raised.
		/// </summary>
		public AutoTicker(int interval = 20, bool enabled = false) {
			timer = new Timer();
			timer.Interval = interval;
			timer.Tick += global_timer_Tick;
			timer.Start();
			timer.Enabled = enabled;
		}

		private void global_timer_Tick(object sender, EventArgs e) {
			syncTick();
		}

		public bool Enable {
			get { return timer.Enabled; }
			// Resetting old_time on enable stops the first tick from counting the whole time the
			// ticker was disabled (that would hit the 1000 ms cap).
			set {
				if (value)
					old_time = DateTime.Now.Ticks;
				timer.Enabled = value;
			}
		}

		public int Interval {
			get { return timer.Interval; }
			set { timer.Interval = value; }
		}
	}
#endif
}

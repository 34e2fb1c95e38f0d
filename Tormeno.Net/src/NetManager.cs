namespace Tormeno.Net {
	using Tormeno.Net.Desc.Profile;
	using Net.Desc;
	using Net.Driver;
	using Net.Graph;
	using Net.Libs;
	using Net.Log;
	using System.Collections.Generic;

	public class NetManager {
		#region Компоненты
		public LogSystem LogSystem { get; private set; }

		public InterfaceDriverLibrary DriverLibrary { get { return InterfaceDriverLibrary.Instance; } }

		public iDeviceLibrary DeviceLibrary { get; private set; }



		public PortManager PortManager { get; private set; }

		public iTickDistributor Ticker {
			get;
			private set;
		}
		public iPersistentStore Store { get; set; }

		#endregion

		/// <summary>
		/// Logging and ports must exist before the ticker is hooked up, since tick handlers use
		/// them straight away.
		/// </summary>
		private void pre_init(iTickDistributor ticker, int logDepth) {
			this.LogSystem = new LogSystem(this.ToString(), logDepth);
			this.PortManager = new PortManager(this.LogSystem);
			this.PortManager.registerAllWellKnownPortExplorer();
			this.Ticker = ticker;
			// With no ticker supplied, a private AutoTicker fires every 20 ms (WinForms build); elsewhere
			// a private ManualTicker runs each time the caller calls syncTick().
			if (this.Ticker == null)
#if WINFORMS
				this.Ticker = new AutoTicker(20, false) {
					Interval = 20,
					Enable = true,
				};
#else
				this.Ticker = new ManualTicker();
#endif
			// The five stages run per tick as: port receive, net receive, net and port tick, net
			// transmit, port transmit.
			this.Ticker.PostPostTickEvent += this.Ticker_PostPostTickEvent;
			this.Ticker.PostTickEvent += this.Ticker_PostTickEvent;
			this.Ticker.TickEvent += this.TickDistributor_TickEvent;
			this.Ticker.PreTickEvent += this.Ticker_PreTickEvent;
			this.Ticker.PrePreTickEvent += this.Ticker_PrePreTickEvent;
		}

		/// <summary> БЕЗ ДатаСервиса, ПЕРСОНАЛЬНЫЙ ТИКЕР</summary>
		public void init(iTickDistributor ticker = null, int logHistoryDepth = 256) {
			this.pre_init(ticker, logHistoryDepth);
			this.DeviceLibrary = new DeviceLibrary();
			this.post_init();
		}

		/// <summary> без "гарантированных" ключей</summary>
		public void init(Tormeno.UDDB.iUDDB uddb, iTickDistributor ticker = null, int logHistoryDepth = 256) {
			this.pre_init(ticker, logHistoryDepth);
			this.DeviceLibrary = new DeviceLibrary(uddb);
			this.post_init();
		}

		public void init(Tormeno.UDDB.iUDDB uddb, iPersistentStore store, iTickDistributor ticker = null, int logHistoryDepth = 256) {
			this.pre_init(ticker, logHistoryDepth);
			this.DeviceLibrary = new DeviceLibrary(uddb);
			this.Store = store;
			this.post_init();
		}

		/// <summary>
		/// The profile logger is parented to this manager's log, so that log must already exist
		/// when this runs.
		/// </summary>
		private void post_init() {
			ProfileManager.Instance.Logger.Parent = this.LogSystem;
			ProfileManager.Instance.registerProfile(new ConfigProfileManager());
			ProfileManager.Instance.registerProfile(new ComplexProfileManager());
		}

		#region Миграция в будущее
		public iVirtualNet getNet(string name) {
			foreach (iVirtualNet o in this.Nets) {
				if (o.Name == name)
					return o;
			}
			return null;
		}

		/// <summary>
		/// Returns the existing net when the name is taken, so calling it twice with one name
		/// yields one net.
		/// </summary>
		public iVirtualNet createNet(string net_name) {
			iVirtualNet net = this.getNet(net_name);
			if (net != null)
				return net;

			VirtualNet obj = new VirtualNet(net_name, this.LogSystem, null);
			this.nets.Add(obj);
			return obj;
		}


		/// <summary>
		/// Returns false when no net has that name.
		/// </summary>
		public bool removeNet(string netName) {
			VirtualNet net = this.getNet(netName) as VirtualNet;
			if (net == null)
				return false;
			return this.nets.Remove(net);
		}

		public bool isNetExist(string net_name) {
			return this.getNet(net_name) != null;
		}

		private IEnumerable<iVirtualNet> Nets { get { return this.nets; } }

		#endregion

		public void syncTick() {
			this.Ticker.syncTick();
		}

		#region Реализация системных обратных вызовов


		#region Manager Tick

		/// <summary>
		/// Ports read first so the nets see this tick's incoming data.
		/// </summary>
		private void Ticker_PrePreTickEvent(int delta_time) {
			this.PortManager.tick_rx();
		}

		private void Ticker_PreTickEvent(int delta_time) {
			for (int n = 0; n < this.nets.Count; n++)
				this.nets[n].tick_rx();
		}

		/// <summary>
		/// Nets are ticked before ports within the same stage.
		/// </summary>
		private void TickDistributor_TickEvent(int delta_time) {
			for (int n = 0; n < this.nets.Count; n++)
				this.nets[n].tick(delta_time);
			this.PortManager.tick(delta_time);
		}

		private void Ticker_PostTickEvent(int delta_time) {
			for (int n = 0; n < this.nets.Count; n++)
				this.nets[n].tick_tx();
		}

		/// <summary>
		/// Ports transmit last, after the nets have queued their output.
		/// </summary>
		private void Ticker_PostPostTickEvent(int delta_time) {
			this.PortManager.tick_tx();
		}
		#endregion Manager Tick
		#endregion

		#region Синглтонство
		private static NetManager instance;

		/// <summary>
		/// Lazy creation without locking; the first access from two threads at once may build two
		/// instances.
		/// </summary>
		public static NetManager Instance {
			get {
				if (NetManager.instance == null)
					NetManager.instance = new NetManager();
				return NetManager.instance;
			}
		}

		/// <summary>
		/// Frame factories and default drivers are registered once, when the singleton is built.
		/// </summary>
		private NetManager() {
			Packet.InitFrameFactory();
			InterfaceDriverLibraryStuff.registerAllDefaultDriver(InterfaceDriverLibrary.Instance);
		}

		private System.Collections.Generic.List<VirtualNet> nets = new System.Collections.Generic.List<VirtualNet>();
		#endregion

		public override string ToString() {
			return "NetManager";
		}
	}
}

namespace Tormeno.Net {
	/// <summary>
	/// Базовый конфиг
	/// </summary>
	public class ProtoTiming : iProtoParam {
		/// <summary>
		/// Every new instance starts with the defaults, so a partly filled config never carries
		/// zero timeouts.
		/// </summary>
		public ProtoTiming() {
			this.setDefault();
		}

		public void setDefault() {
			this.CHANNEL_ASYNC_WAIT_ACK_TIMEOUT = 2000;
			this.CHANNEL_SYNC_WAIT_ACK_TIMEOUT = 1200;
			this.CHANNEL_TXQUEUE_ROTTEN_TIMEOUT = 3000;
			this.CHANNEL_AUTOACK_TIMEOUT = 20;
			this.CHANNEL_UNPLUGED_HEARTBEAT_TIMEOUT = 800;
			this.CHANNEL_HEARTBEAT_TIMEOUT = 1500;
			// Derived from the heartbeat period, so it must be set after it: 1500 * 2.1 = 3150 ms,
			// a little over two missed heartbeats.
			this.CHANNEL_MAX_SILENT_TIME = (int)(this.CHANNEL_HEARTBEAT_TIMEOUT * 2.1);
		}

		/// <summary>
		/// Copies the stored max silent time as is rather than deriving it again, so a source with
		/// a custom value keeps it.
		/// </summary>
		public void copyFrom(iProtoParam p) {
			this.CHANNEL_ASYNC_WAIT_ACK_TIMEOUT = p.CHANNEL_ASYNC_WAIT_ACK_TIMEOUT;
			this.CHANNEL_SYNC_WAIT_ACK_TIMEOUT = p.CHANNEL_SYNC_WAIT_ACK_TIMEOUT;
			this.CHANNEL_TXQUEUE_ROTTEN_TIMEOUT = p.CHANNEL_TXQUEUE_ROTTEN_TIMEOUT;
			this.CHANNEL_AUTOACK_TIMEOUT = p.CHANNEL_AUTOACK_TIMEOUT;
			this.CHANNEL_UNPLUGED_HEARTBEAT_TIMEOUT = p.CHANNEL_UNPLUGED_HEARTBEAT_TIMEOUT;
			this.CHANNEL_HEARTBEAT_TIMEOUT = p.CHANNEL_HEARTBEAT_TIMEOUT;
			this.CHANNEL_MAX_SILENT_TIME = p.CHANNEL_MAX_SILENT_TIME;
		}

		/// <summary> Время ожидания ответа на асинхронную команду, мсек </summary>
		public int CHANNEL_ASYNC_WAIT_ACK_TIMEOUT { get; set; }

		/// <summary> Время ожидания ответа на синхронную команду, мсек  </summary>
		public int CHANNEL_SYNC_WAIT_ACK_TIMEOUT { get; set; }

		/// <summary> Время устаревания очереди передатчика </summary>
		public int CHANNEL_TXQUEUE_ROTTEN_TIMEOUT { get; set; }

		/// <summary> Таймаут автоподтверждения </summary>
		public int CHANNEL_AUTOACK_TIMEOUT { get; set; }

		/// <summary> Таймаут </summary>
		public int CHANNEL_UNPLUGED_HEARTBEAT_TIMEOUT { get; set; }

		/// <summary> Период разбрасывания сообщений HEARTBEAT, мсек </summary>
		public int CHANNEL_HEARTBEAT_TIMEOUT { get; set; }

		/// <summary>
		/// Silence limit in milliseconds; the default is tied to CHANNEL_HEARTBEAT_TIMEOUT by
		/// setDefault.
		/// </summary>
		public int CHANNEL_MAX_SILENT_TIME { get; set; }
	}
}

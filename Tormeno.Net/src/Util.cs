/*
 * Extension methods that turn result enums into display text and map send results onto transport
 * result codes.
 */
namespace Tormeno.Net {
	public static class SendResultStuff {
		/// <summary>
		/// Only Ok has explicit text; every other value falls back to the enum name.
		/// </summary>
		public static string HumanFriendlyName(this eSendResult self) {
			switch (self) {
				case eSendResult.Ok:
					return "Ok";
			}
			return self.ToString();
		}

		public static eTransportResultCode convertToTransportResultCode(this eSendResult self) {
			// Error is the starting value, so any eSendResult without a case below maps to Error.
			eTransportResultCode ret = eTransportResultCode.Error;
			switch (self) {
				case eSendResult.Ok:
					ret = eTransportResultCode.Delivery; // доставлено
					break;

				case eSendResult.SendError:
					ret = eTransportResultCode.Error; // ошибка
					break;

				case eSendResult.ChannelTripleTimeout:
					ret = eTransportResultCode.Timeout; // тайм-аут
					break;

				// ChannelRotten and TrafficJam both map to OverflowDirection, so the original send
				// result cannot be recovered from the transport code.
				case eSendResult.ChannelRotten:
					ret = eTransportResultCode.OverflowDirection; // очередь переполнена
					break;

				case eSendResult.Nacked:
					ret = eTransportResultCode.NotAcked; // нет квитирования
					break;
				case eSendResult.PacketError:
					ret = eTransportResultCode.PacketError; // не правильный пакет
					break;
				case eSendResult.TrafficJam:
					ret = eTransportResultCode.OverflowDirection; // Trafiic Jam
					break;
				case eSendResult.Unbinded:
					ret = eTransportResultCode.OfflineDirection; // не подключен
					break;
			}
			return ret;
		}
	}

	public static class TransportResultCodeStuff {
		/// <summary>
		/// Same pattern as above: Delivery is spelled out and the rest use the enum name.
		/// </summary>
		public static string HumanFriendlyName(this eTransportResultCode self) {
			switch (self) {
				case eTransportResultCode.Delivery:
					return "Delivery";
			}
			return self.ToString();
		}
	}

	public static class URBResultCodeStuff {
		public static string HumanFriendlyName(this eURBResultCode self) {
			switch (self) {
				case eURBResultCode.Ok:
					return "Ok";
			}
			return self.ToString();
		}
	}
}

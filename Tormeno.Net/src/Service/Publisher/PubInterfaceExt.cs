/*
 * Copies feed descriptors, status counters and subscription options into a named-item Instance,
 * and reads subscription options back from one. Each value goes to, or comes from, the item whose
 * name matches the field, so saving and then loading a SubscriptionOption uses the same eight item
 * names and round-trips.
 */
using Tormeno.Net;
using Tormeno.Net.Desc;

namespace Tormeno.Net.Service.Publisher {
	public static class PubInterfaceExt {

		public static void save(this iFeedDescriptor self,Instance dst) {
			dst.getItem("feed_desc").Value = self.Descriptor;
			// Names of eight or more characters are cut to their first eight, so "TemperatureFeed"
			// is stored as "Temperat"; shorter names are stored unchanged.
			dst.getItem("feed_name").Value = self.Name.Length<8 ? self.Name : self.Name.Substring(0,8);
			(dst.getItem("caps") as BitfieldInstance).BitfieldValue = self.Caps;
			(dst.getItem("topics") as BitfieldInstance).BitfieldValue = self.Topics;
		}

		public static void save(this iStatus self,Instance dst) {
			dst.getItem("position").Value = self.Position;
			dst.getItem("length").Value = self.Length;
			dst.getItem("dropped").Value = self.Dropped;
		}

		public static void save(this SubscriptionOption self,Instance dst) {
			dst.getItem("start_position").Value = self.start_position;
			dst.getItem("topics_filter").Value = self.topics_filter;
			dst.getItem("priority").Value = self.priority;
			dst.getItem("ping_timeout").Value = self.ping_timeout;
			dst.getItem("traffic_limit").Value = self.traffic_limit;
			dst.getItem("message_limit").Value = self.message_limit;
			dst.getItem("tx_queue_capacity").Value = self.tx_queue_capacity;
			dst.getItem("drop_timeout").Value = self.drop_timeout;
		}

		public static void load(this SubscriptionOption self,Instance src) {
			self.start_position = src.getItem("start_position").Value;
			self.topics_filter = src.getItem("topics_filter").Value;
			self.priority = src.getItem("priority").Value;
			self.ping_timeout = src.getItem("ping_timeout").Value;
			self.traffic_limit = src.getItem("traffic_limit").Value;
			self.message_limit = src.getItem("message_limit").Value;
			self.tx_queue_capacity = src.getItem("tx_queue_capacity").Value;
			self.drop_timeout = src.getItem("drop_timeout").Value;
		}
	}

}

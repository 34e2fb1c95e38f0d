/*
 * Declares an empty SubscriptionOptions type and a Subscriber whose methods take a remote address
 * with a feed name and options, or with a completion callback.
 */
using System;
using System.Collections.Generic;

namespace Tormeno.Net.Service.Publisher {

	public class SubscriptionOptions {


	}

	public class Subscriber {

		public iSubscriberSubscription subscribe(iNetAddress addr,string feed_name,SubscriptionOptions op) {
			return null;
		}

		public void getCapabilities(iNetAddress addr,Action<ResultCode,Capabilities> completer) {

		}

		public void enumerateFeeds(iNetAddress addr,Action<ResultCode,eRC,List<iFeedDescriptor>> completer) {
		}

	}

	
}

/*
 * Binds one feed to its subscriptions: each message the feed raises is passed to every
 * subscription's incoming, in the order they subscribed. Subscribing registers the subscription
 * both in this list and with the feed.
 */
using System;
using System.Collections.Generic;


namespace Tormeno.Net.Service.Publisher.Server {

	public class Feeder: IDisposable {

		public Feeder(Publisher host,iFeed feed) {
			Host = host;
			Feed = feed;
			Feed.onMessage += onMessage;
		}

		public void Dispose() {

			// Feed is set to null on disposal, so a repeated Dispose returns here.
			if(Feed==null) return;

			Feed.onMessage -= onMessage;
			Feed = null;

			foreach(iPublisherSubscription s in subscriptions) {
				s.close(eCloseReason.CloseFeed);
			}

			subscriptions.Clear();
		}

		public Publisher Host { get; }

		public iFeed Feed {
			get; private set;
		}

		private readonly List<iPublisherSubscription> subscriptions = new List<iPublisherSubscription>();

		public IReadOnlyList<iPublisherSubscription> Subscriptions { get { return subscriptions; } }

		public void subscribe(iPublisherSubscription ss) {
			subscriptions.Add(ss);
			Feed.subscribe(ss);
		}

		public void unsubscribe(iPublisherSubscription ss) {
			// Removal succeeds only for a subscription this feeder holds, so calling unsubscribe
			// on every feeder detaches and closes it just once.
			if(subscriptions.Remove(ss)) {
				Feed.unsubscribe(ss);
				ss.close(eCloseReason.Unsubscribe);
			}
		}

		private void onMessage(iFeed feed,iMessage msg) {
			foreach(iPublisherSubscription s in subscriptions) {
				s.incoming(msg);
			}
		}
	}

}

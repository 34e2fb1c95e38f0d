/*
 * Serves registered feeds to remote subscribers through a host device. The Server built on that
 * device calls back into this object, as its subscription factory, to create subscriptions by feed
 * name. Each new subscription joins the shared list, which the Transmitter was also given, and the
 * Feeder for its feed. The global ticker drives one cycle per tick: the server, each subscription,
 * removal of closed subscriptions, then the transmitter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Tormeno.Net;
using Tormeno.Net.Service.Publisher.Server;

namespace Tormeno.Net.Service.Publisher {

	public class Publisher: IDisposable,iPublisherSubscriptionFactory {

		public event Action<Publisher,iPublisherSubscription> onSubscribe;

		public event Action<Publisher,iPublisherSubscription> onUnsubscribe;

		private readonly Transmitter tx;

		private Server.Server server;

		private readonly List<Feeder> feeders = new List<Feeder>();

		private readonly List<PublisherSubscription> subscriptions = new List<PublisherSubscription>();

		private readonly Random rnd = new Random((int)DateTime.Now.Ticks);

		public Publisher(iVirtualDevice host) {

			if(host==null) throw new ArgumentNullException(nameof(host));

			server = new Server.Server(this,host) { SubscriptionFactory = this };

			tx = new Transmitter(subscriptions,null) {
				NetDriver = server.Feed1_EventRequest
			};

			NetManager.Instance.Ticker.TickEvent += onTick;

		}

		public void Dispose() {

			// A null server marks the object as disposed, so a second Dispose does nothing.
			if(server==null) return;

			NetManager.Instance.Ticker.TickEvent -= onTick;

			server.Dispose();
			server = null;

			foreach(Feeder f in feeders) {
				f.Dispose();
			}

			feeders.Clear();
		}

		public Capabilities getCapabilities() {
			return new Capabilities();
		}

		public iVirtualDevice Host { get { return server.Device; } }

		public IReadOnlyList<Feeder> Feeds { get { return feeders; } }

		public iPublisherSubscription getSubscription(int handle) {
			return subscriptions.FirstOrDefault(it => it.Handle==handle);
		}

		public void registerFeed(iFeed feed) {

			if(feed==null) throw new ArgumentNullException(nameof(feed));

			Feeder f = new Feeder(this,feed);

			feeders.Add(f);
		}

		public bool unregisterFeed(iFeed feed) {

			// Feeds match by reference; only the first match is disposed, which closes its
			// subscriptions, and then removed.
			for(int a=0; a<feeders.Count; a++) {
				if(feeders[a].Feed==feed) {
					feeders[a].Dispose();
					feeders.RemoveAt(a);
					return true;
				}
			}

			return false;
		}

		private void onTick(int dt) {

			// A zero elapsed time skips the whole cycle, including the removal of closed
			// subscriptions.
			if(dt==0) return;

			server.tick(dt);

			foreach(PublisherSubscription ss in subscriptions) {
				ss.tick(dt);
			}

			// Unsubscribed (or timed out) subscriptions leave their feed and the list.
			foreach(PublisherSubscription ss in subscriptions.Where(s => s.Closed).ToList()) {
				subscriptions.Remove(ss);
				// Every feeder is asked, but Feeder.unsubscribe acts only on the one that holds
				// this subscription.
				foreach(Feeder f in feeders) f.unsubscribe(ss);
				onUnsubscribe?.Invoke(this,ss);
			}

			tx.tick(dt);
		}

		eRC iPublisherSubscriptionFactory.make(string feed_name,SubscriptionOption op,int pass,bool start,NetPath sender_addr,out iPublisherSubscription sub) {

			sub = null;

			// The first feeder whose descriptor name equals feed_name exactly is used; a later
			// feeder with the same name is never reached.
			Feeder fd = feeders.FirstOrDefault(f=>f.Feed.Descriptor.Name==feed_name);

			if(fd==null) return eRC.UnknownFeed;

			var ps = new PublisherSubscription(makeHandle(),op,pass) {
				SubscriptorAddress = AddressFactory.create(sender_addr)
			};
			sub = ps;
			subscriptions.Add(ps);
			fd.subscribe(ps);

			if(start) {
				sub.command(eCommand.Start,0);
			}

			onSubscribe?.Invoke(this,sub);

			return eRC.Ok;
		}

		private int makeHandle() {

			int h = 0;

			do {
				// Next(0xFFFF) yields 0 to 65534; zero and handles already in use are drawn again,
				// so each handle lies in 1..65534 and is unique among current subscriptions.
				h = rnd.Next(0xFFFF);
			} while(h==0 || getSubscription(h)!=null);

			return h;
		}

		public IEnumerable<iPublisherSubscription> Subscriptions { get { return subscriptions; } }

	}

}

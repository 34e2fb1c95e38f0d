/*
 * Shares network requests for telemetry. Callers ask for a property by device address and name;
 * one Device per address string and one Props per property name collect every pending reply and
 * fail pair. Each Device runs a handshake: it fetches the device card, builds an interface from
 * the card's VID, and only then brings its properties online. Props answer queued requests from
 * the cached value while it is younger than DataRottenTimeout. Otherwise they send at most one
 * request per 1000 ms and fan the result out to every waiter. All progress is driven by tick.
 */
using System;
using System.Collections.Generic;
using Tormeno.Net.Desc;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Libs;

namespace Tormeno.Net.Service.DM
{
	public class TelemetryDriver: IDisposable
	{
		private class Props: IDisposable
		{
			private long timer;
			private List<Tuple<ReplyDelegate<iPropertyRequest>,FailDelegate<iPropertyRequest>>> reqs = new List<Tuple<ReplyDelegate<iPropertyRequest>, FailDelegate<iPropertyRequest>>>();

			public Props(Device dev, string name)
			{
				this.Device = dev;
				this.Name = name;
				// Starts far above the default DataRottenTimeout of 3000, so nothing is answered
				// from the empty cache before the first real reply.
				this.LastUpdateTimeout = 86400000;
			}

			public string Name { get; set; }
			public Desc.Instance Value { get; set; }
			public long LastUpdateTimeout { get; set; }
			public iPropertyRequest Property { get; set; }

			public Device Device { get; private set; }

			/// <summary>
			/// Always returns true. The outcome reaches the caller later, from tick, reply or fail.
			/// </summary>
			public bool request(ReplyDelegate<iPropertyRequest> reply, FailDelegate<iPropertyRequest> fail)
			{
				this.reqs.Add(new Tuple<ReplyDelegate<iPropertyRequest>, FailDelegate<iPropertyRequest>>(reply, fail));
				return true;
			}

			public void tick(int dt)
			{
				// Both counters keep growing even with no pending requests. After a quiet period,
				// the first stale request is therefore sent on the first tick instead of after a
				// 1000 ms wait.
				this.LastUpdateTimeout += dt;
				this.timer += dt;

				if (this.reqs.Count == 0)
					return;

				if (this.LastUpdateTimeout < this.Device.Host.DataRottenTimeout)
				{
					foreach (var i in this.reqs)
					{
						i.Item1(null, this.Value, null);
					}
					this.reqs.Clear();
					return;
				}

				if (this.timer < 1000) return;
				this.timer = 0;

				// While there is no property interface, waiters fail locally with UnknownItemID
				// instead of waiting for the device.
				if (this.Property == null)
				{
					foreach (var i in this.reqs)
					{
						i.Item2(null, eErrorSide.Local, new ResultCode( eURBResultCode.UnknownItemID ), null);
					}
					this.reqs.Clear();
				}
				else
				{
					this.Property.send(null);
				}
			}

			public void online(iRemoteClientInterface ifc)
			{
				this.Property = ifc.get(this.Name, this.reply, this.fail);
			}

			public void offline()
			{
				if (this.Property != null)
				{
					this.Property.Dispose();
					this.Property = null;
				}
			}

			public void Dispose()
			{
				if (this.Property != null)
				{
					this.Property.Dispose();
					this.Property = null;
				}
				this.reqs.Clear();
			}

			/// <summary>
			/// A reply resets the cache age to 0, so requests over the next DataRottenTimeout
			/// milliseconds are served from Value.
			/// </summary>
			private void reply(iPropertyRequest host, Instance ret_value, object tag)
			{
				this.LastUpdateTimeout = 0;
				this.Value = ret_value;

				foreach (var i in this.reqs)
				{
					i.Item1(host, ret_value, tag);
				}
				this.reqs.Clear();
			}

			private void fail(iPropertyRequest host, eErrorSide side, ResultCode rc, object tag)
			{
				foreach (var i in this.reqs)
				{
					i.Item2(host, side, rc, tag);
				}
				this.reqs.Clear();
			}
		}

		private class Device: IDisposable
		{
			private enum eState { Offline, Handshake, Online, Fail }
			private eState state;
			private int timer;
			private iMethodRequest getDevCardMethod;
			private iRemoteClientInterface private_interface;

			public Device(TelemetryDriver host, MailAddress addr)
			{
				this.Host = host;
				this.Address = addr;
				this.state = eState.Offline;
				var only_for_fetching_information = VirtualNetStuff.makeCustomRemoteInterface(this.Host.Service.Net, addr, WellKnownStuff.getInterfaceID(WellKnownInterface.Urb), SystemUser.Instance);
				this.getDevCardMethod = only_for_fetching_information.call("getDevCard", this.reply, this.fail);
			}

			public TelemetryDriver Host { get; private set; }
			public MailAddress Address { get; private set; }
			public DeviceCard Card { get; private set; }
			private Dictionary<string, Props> properties = new Dictionary<string, Props>();

			public bool request(string prop_name, ReplyDelegate<iPropertyRequest> reply, FailDelegate<iPropertyRequest> fail)
			{
				Props props = null;
				if (!this.properties.TryGetValue(prop_name, out props))
				{
					props = new Props(this, prop_name);
					this.properties.Add(prop_name, props);

					// A property added after the handshake is brought online at once with the
					// interface already created.
					if (this.private_interface != null)
						props.online(this.private_interface);
				}

				return props.request(reply, fail);
			}

			public void tick(int dt)
			{
				// Properties tick before the state step, so they act on the interface state left
				// by the previous tick.
				foreach (var i in this.properties.Values)
				{
					i.tick(dt);
				}

				switch (this.state)
				{
					case eState.Offline:
						this.Card = null;
						this.getDevCardMethod.send(null);
						this.state = eState.Handshake;
						break;

					case eState.Handshake:
						if (this.Card != null)
						{
							this.state = eState.Online;
							this.private_interface = RemoteInterfaceFactory.create(this.Host.Service.Net.MasterHub, this.Address, (int)this.Card.VID, 255, SystemUser.Instance);
							// With no interface, Card is cleared while the state is already
							// Online. The next tick then moves to Fail and retries after 10000 ms.
							if (this.private_interface == null)
							{
								this.Host.Service.Log.write(this, eLogType.Error, "Не найдено описание для устройства с VID:" + this.Card.VID);
								this.Card = null;
							}
							else
							{
								foreach (var j in this.properties.Values)
								{
									j.online(this.private_interface);
								}
							}
						}
						break;

					case eState.Online:
						// Card becomes null after a failed deserialization or a missing interface
						// description. In that case every property goes offline and the retry
						// waits 10000 ms.
						if (this.Card == null)
						{
							this.state = eState.Fail;
							this.timer = 10000;

							foreach (var j in this.properties.Values)
							{
								j.offline();
							}
						}
						break;

					case eState.Fail:
						this.timer -= dt;
						if (this.timer < 0)
							this.state = eState.Offline;
						break;
				}
			}

			public void Dispose()
			{
				foreach (var i in this.properties.Values)
				{
					i.Dispose();
				}
				this.properties.Clear();

				if (this.getDevCardMethod != null)
				{
					this.getDevCardMethod.Dispose();
					this.getDevCardMethod = null;
				}
			}

			private void reply(iMethodRequest host, Desc.Instance ret_value, object tag)
			{
				// Copies the reply Instance into a DeviceCard by saving it to a serial stream and
				// loading the card back from that stream. Any exception leaves Card null.
				this.Card = new DeviceCard();
				try
				{
					var buff = new SerialStream(256);
					ret_value.save(buff);
					this.Card.load(buff);
				}
				catch (Exception e)
				{
					this.Host.Service.Log.write(this, eLogType.Error, "Ошибка десериализации DeviceCard. " + e.Message);
					this.Card = null;
				}
			}

			private void fail(iMethodRequest host, eErrorSide side, ResultCode rc, object tag)
			{
				// A failed card request jumps straight to Fail from any state. The handshake is
				// retried once 10000 ms have run down.
				this.Host.Service.Log.write(this, eLogType.Error, "Ошибка при запросе телеметрии " + rc.ToString());
				this.state = eState.Fail;
				this.timer = 10000;
			}

			public override string ToString()
			{
				return "TelemetryDriver.Device Address:" + this.Address.ToString();
			}
		}

		private Dictionary<string, Device> devices = new Dictionary<string, Device>();

		public TelemetryDriver(DMService host)
		{
			this.Service = host;
			this.DataRottenTimeout = 3000;
		}

		public DMService Service { get; private set; }
		public int DataRottenTimeout { get; set; }

		public bool request(MailAddress addr, string prop_name, ReplyDelegate<iPropertyRequest> reply, FailDelegate<iPropertyRequest> fail)
		{
			Device dev = null;
			// Devices are keyed by the address text, so equal addresses share one Device and its
			// cached properties.
			if (!this.devices.TryGetValue(addr.ToString(), out dev))
			{
				dev = new Device(this, addr);
				this.devices.Add(addr.ToString(), dev);
			}
			return dev.request(prop_name, reply, fail);
		}

		public void tick(int dt)
		{
			// A zero step is skipped, so no card request is sent and no property timer advances on
			// it.
			if (dt == 0) return;

			foreach (var i in this.devices.Values)
			{
				i.tick(dt);
			}
		}

		public void Dispose()
		{
			foreach (var i in this.devices.Values)
			{
				i.Dispose();
			}
			this.devices.Clear();
		}
	}
}

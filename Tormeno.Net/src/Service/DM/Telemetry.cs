/*
 * Polls a device's configured telemetry properties through the shared TelemetryDriver.
 * TelemetryList builds one Telemetry per config entry, numbered from 0, and its tick passes the
 * driver to each one. While idle, each Telemetry counts down and sends a request once the timer
 * drops below zero. It then waits until reply or fail sets the updated flag, and only then rearms
 * the countdown with RefreshTimeMs. Polling runs only while the device's active kit matches the
 * kit the telemetry is bound to.
 */
using System;
using System.Collections.Generic;
using Tormeno.Net.Desc;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Libs;

namespace Tormeno.Net.Service.DM
{
	public class TelemetryList: IDisposable
	{
		/// <summary>
		/// Kit1 | Kit2 equals Both, so the ORs in Telemetry.setup give Both when both suffixes are set.
		/// </summary>
		[Flags]
		public enum eBindedKit { Unknown = 0, Kit1 = 1, Kit2 = 2, Both = 3 }

		public class Telemetry
		{
			private int timer;
			private bool wait_reply;
			private bool updated;
			private string[] selectors;

			public Telemetry(int id, Device dev, DMConf.Telemetry cfg)
			{
				this.ID = id;
				this.Device = dev;
				this.Conf = cfg;
				this.timer = 0;
				this.wait_reply = false;
				this.updated = false;
				this.setup();
			}

			public int ID { get; private set; }
			public Device Device { get; private set; }
			public DMConf.Telemetry Conf { get; private set; }
			public string Title { get { return this.Conf.Title; } }
			public string Text { get { return this.Conf.Text; } }
			public eBindedKit Kit { get; private set; }
			public MailAddress Path2Kit1 { get; private set; }
			public MailAddress Path2Kit2 { get; private set; }
			public Instance Value { get; private set; }

			public void tick(int dt, TelemetryDriver net)
			{
				// This return also skips the waiting branch. A reply that arrives while the kit is
				// not current is therefore only taken up once the kit becomes current again.
				if (!this.isActualKit()) return;

				if (!this.wait_reply)
				{
					this.timer -= dt;
					// The timer starts at 0, so the first tick with a positive dt sends at once. A
					// dt of 0 keeps 0 < 0 false.
					if (this.timer < 0)
					{
						// The path of the device's active kit is used.
						var path_addr = this.Device.ActiveKit == Device.eActiveKit.Kit2 ? this.Path2Kit2 : this.Path2Kit1;
						if (net.request(path_addr, this.Conf.PropertyName, this.reply, this.fail))
						{
							this.wait_reply = true;
							this.updated = false;
						}
						else
						{
							// A refused request is retried after a full refresh period and never
							// enters the wait state.
							this.timer = this.Conf.RefreshTimeMs;
						}
					}
				}
				else
				{
					if (this.updated)
					{
						this.updated = false;
						this.wait_reply = false;
						this.timer = this.Conf.RefreshTimeMs;
					}
				}
			}

			private bool isActualKit()
			{
				var state = this.Device.ActiveKit;
				if (state == Device.eActiveKit.None) return false;
				if (this.Kit == eBindedKit.Both) return true;
				if (state == Device.eActiveKit.Kit1 && this.Kit == eBindedKit.Kit1) return true;
				if (state == Device.eActiveKit.Kit2 && this.Kit == eBindedKit.Kit2) return true;

				return false;
			}

			private void setup()
			{
				// With no suffix the telemetry follows both kits. Otherwise each non-null suffix
				// adds its kit bit: a Kit1 suffix alone gives Kit1, and both suffixes give Both.
				if (this.Conf.PathSuffixKit1 == null &&
				    this.Conf.PathSuffixKit2 == null)
					   this.Kit = eBindedKit.Both;

				this.Kit |= this.Conf.PathSuffixKit1 == null ? 0 : eBindedKit.Kit1;
				this.Kit |= this.Conf.PathSuffixKit2 == null ? 0 : eBindedKit.Kit2;
				// A null suffix concatenates as an empty string, so that kit's path is just the
				// device's NetPath.
				this.Path2Kit1 = new MailAddress( this.Device.Conf.NetPath + this.Conf.PathSuffixKit1 );
				this.Path2Kit2 = new MailAddress( this.Device.Conf.NetPath + this.Conf.PathSuffixKit2 );

				if (!String.IsNullOrEmpty(this.Conf.DataSelector))
					this.selectors = this.Conf.DataSelector.Split('.');
			}

			private void reply(iPropertyRequest host, Instance ret_value, object tag)
			{
				// Without a selector the whole reply is kept. With one, the dotted selector parts
				// pick out a sub-value, and a null result is logged but still stored.
				this.Value = this.selectors == null ? ret_value :
				                                      InstanceStuff.select(ret_value, this.selectors);

				if (this.Value == null)
					this.Device.Logger.write(this, eLogType.Error, "Ошибка при применении селектора " + this.Conf.DataSelector + " к значению " + ret_value.ToString());

				this.updated = true;
			}

			private void fail(iPropertyRequest host, eErrorSide side, ResultCode rc, object tag)
			{
				// A failure also sets updated so that tick rearms the timer, while Value keeps its
				// previous content.
				this.updated = true;
				this.Device.Logger.write(this, eLogType.Error, "Ошибка при запросе телеметрии " + rc.ToString());
			}

			public override string ToString()
			{
				return this.Device.FullName + ".Telemtry[" + this.ID + "]";
			}
		}

		public TelemetryList(Device dev, IEnumerable<DMConf.Telemetry> cfg)
		{
			this.Device = dev;
			this.setup(cfg);
		}

		public Device Device { get; private set; }
		public IEnumerable<Telemetry> Value { get { return this.tel_list; } }
		public List<Telemetry> tel_list = new List<Telemetry>();

		public void Dispose()
		{
			this.tel_list.Clear();
		}

		public void tick(int dt)
		{
			foreach (var i in this.tel_list)
			{
				i.tick(dt, this.Device.Group.Service.TelemetryDriver);
			}
		}

		private void setup(IEnumerable<DMConf.Telemetry> cfg)
		{
			if (cfg == null) return;

			var count = 0;
			foreach (var i in cfg)
			{
				this.tel_list.Add(new Telemetry(count++, this.Device, i));
			}
		}
	}
}

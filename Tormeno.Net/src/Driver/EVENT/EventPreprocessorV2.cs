/*
 * Collects event notifications from remote devices and passes each one, parsed into a Message, to
 * every subscribed listener. addSource checks that the device library has an EVENT interface,
 * opens a remote interface to it, registers an EventSource in the host list and then calls init.
 * init sets up the echo and enable property requests and one handler shared by the Event and
 * EchoEvent items. That handler acknowledges each event, builds a Message with makeMessage and
 * interpolate, and hands it to _internalEvent. A global ticker drives tick on every source, and
 * Dispose unhooks that ticker before it releases the listeners and sources.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Text;
using Tormeno.Net.Desc;
using Tormeno.Net.Desc.Attribute;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Gears;
using Tormeno.Net.Libs;
using Tormeno.Net.Log;
using Tormeno.Net.Proto;
using Tormeno.UDDB;
using Tuple = Tormeno.Net.Desc.Tuple;
using Instance = Tormeno.Net.Desc.Instance;
using EnumInstance = Tormeno.Net.Desc.EnumInstance;
using BitfieldInstance = Tormeno.Net.Desc.BitfieldInstance;
using EnumType = Tormeno.Net.Desc.EnumType;

#endregion

namespace Tormeno.Net.Driver.EVENT
{
	/// <summary>Новый препроцессор.</summary>
	public class EventPreprocessorV2 : iLogger, IDisposable
	{
		/// <summary>
		/// Callbacks for listeners: incomingMessage gets each parsed Message, and stateChanged is
		/// called when _internalEvent receives a null message.
		/// </summary>
		public interface iEventListener
		{
			void incomingMessage(EventSource sbs, Message msg);
			void stateChanged(EventSource sbs);
		}

		/// <summary>
		/// Wraps one device's EVENT interface together with its echo subscriber, its property
		/// requests and the token that keeps it in the host's source list.
		/// </summary>
		public class EventSource : IDisposable
		{
			/// <summary>
			/// tick returns for each of these values and throws for any other value.
			/// </summary>
			public enum eState
			{
				Unknown,
				Offline,
				Incompatible,
				Disabled,
				Enabled
			}

			private readonly iEchoSubscriber echo;
			private EventPreprocessorV2 host;
			private iRemoteClientInterface event_interface;
			private IDisposable dependence;
			private iPropertyRequest enable_property;
			private iPropertyRequest get_echo_id_property;
			private bool enabled;
			/// <summary>
			/// Stays -1 until the device reports an echo channel in the range 0..15.
			/// </summary>
			private int echo_id;
			private bool wait_answer;


			/// <summary>
			/// Path and ToString dereference event_interface, so init must run before they are
			/// used. Dispose before init does nothing, because enable_property is still null.
			/// </summary>
			public EventSource(EventPreprocessorV2 host)
			{
				this.host = host;
				enabled = false;
				echo_id = -1;
				echo = host.Net.MasterHub.Echo.createSubscriber();
				State = eState.Unknown;
			}

			/// <summary>
			/// Only mail addresses carry a path; other address kinds give null, and
			/// getSource(NetPath) never matches those.
			/// </summary>
			public NetPath Path
			{
				get { return event_interface.Address.IsMail ? ((MailAddress)event_interface.Address).Path : null; }
			}

			public string Name { get; set; }

			public eState State { get; private set; }

			public void tick(int dt)
			{
				switch (State)
				{
					//Обстоятельства неизвестны
					case eState.Unknown:
						//Сетевое устройство недоступно
					case eState.Offline:
						//Удаленное устройство не способно удовлетворить запрос
					case eState.Incompatible:
						//Удаленное устройство нас пробросом не удовлетворит
					case eState.Disabled:
						//Удаленное устройство удовлетворило подписку на пересылку ошибок
					case eState.Enabled:
						return;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}

			/// <summary>
			/// The host registers this source before calling init, so dep is the token that removes
			/// it from the host list again.
			/// </summary>
			public void init(iRemoteClientInterface ifc, string name, IDisposable dep)
			{
				event_interface = ifc;
				Name = name;
				dependence = dep;


				// The success callback accepts only values from 0 to 15. For example, a reply of 3
				// subscribes echo to channel 3 and stores it, while 16 or -1 is only logged and
				// echo_id keeps its value.
				get_echo_id_property =  ifc.get("TranslationEchoID", (request, value, tag) =>
				{
					wait_answer = false;
					int i = value.Value;
					if (i >= 0 && i < 16)
					{
						echo.subscribe(i);
						echo_id = i;
						host.Logger.write(this, eLogType.Info, "Subscribe to event translation, echo:" + i);
					}
					else
					{
						host.Logger.write(this, eLogType.Info, "Incorrect echo id:" + i);
					}
				}, (request,side, rc, tag) =>
				{
					wait_answer = false;
					// Only UnknownInterfaceID moves the state to Incompatible; other result codes
					// leave the state as it was.
					if (rc.isOuroborosCode())
					{
						var oc = rc.getAsOuroborosCode();
						if (oc == eURBResultCode.UnknownInterfaceID)
						{
							State = eState.Incompatible;
							host.Logger.write(this, eLogType.Info, "Echo translation not supported, try old-style controller");
						}
						else if (oc == eURBResultCode.ItemNotImplemented || oc == eURBResultCode.UnknownItemID)
						{
							host.Logger.write(this, eLogType.Info, "Echo translation not supported, try old-style controller");
						}
					}
					host.Logger.write(this, eLogType.Info, "Echo translation not supported, try old-style controller");
				});

				enable_property = ifc.set("Enable", (request, value, tag) =>
				{
					wait_answer = false;
					// The log text depends only on whether the callback's tag is null.
					host.Logger.write(this, eLogType.Info, tag == null ? "Event translation disabled" : "Event translation enabled");
				}, (request, side, rc, tag) =>
				{
					wait_answer = false;
					host.Logger.write(this, eLogType.Info, "Control of event translation failed, rc:"+rc);
				});






				// One handler is used for both the Event and EchoEvent items (see the assignment
				// after it).
				var e = ifc.Interface.Events.getItem("Event");
				e.Event = (handle) =>
				{
						//Это письмо?
						if (ifc.Address.IsMail && !handle.Session.Sender.Path.TrueEquals(( (MailAddress)ifc.Address ).Path))
						{
							//Фолумаем
							handle.Event.reply(handle);
							return;
						}
						Message msg;
						try
						{
							// The Private interface description for the sender's vid resolves
							// typed placeholders. If it is null, the resolver returns null and
							// interpolate falls back to string-table lookup.
							iDeviceLibrary lib = handle.Event.Interface.Library;
							Desc.iInterface ifc_desc = lib.getInterface(
								(int)handle.Args.Value.args.sender_vid,
								WellKnownStuff.getInterfaceID(WellKnownInterface.Private));
							msg = makeMessage(handle.Args, (type_name) =>
							{
								if (ifc_desc != null)
								{
									return ifc_desc.Types.getItem(type_name);
								}
								else
								{
									return null;
								}
							});
						}
						catch (Exception ex)
						{
							// A parse failure is logged only at Trace level, and the event is
							// still acknowledged.
							host.Logger.write(this, eLogType.Trace, "Ошибка при разборе события: " + ex);
							//Цикл
							handle.Event.reply(handle);
							return;
						}

						// The message text is built only when Trace is enabled in the filter.
						if (host.Logger.Filter.HasFlag(eLogType.Trace))
						{
							host.Logger.write(this, eLogType.Trace, msg.ToString());
						}
						//Цикл
						handle.Event.reply(handle);
						// The reply is sent before the listeners run, so the device is
						// acknowledged even if a listener throws.
						host._internalEvent(this, msg);
					
				};

				ifc.Interface.Events.getItem("EchoEvent").Event = e.Event;
			}

			public bool TranslationEnabled
			{
				get { return enabled; }
				set
				{
					if (enabled == value)
					{
						return;
					}
					enabled = value;
				}
			}

			/// <summary>
			/// The enable_property guard makes a second call a no-op. This matters because host
			/// disposal and the list's dispose callback can both reach this method.
			/// </summary>
			public void Dispose()
			{
				if (enable_property == null)
				{
					return;
				}
				TranslationEnabled = false;
				enable_property.Dispose();
				enable_property = null;
				get_echo_id_property.Dispose();
				get_echo_id_property = null;
				if (dependence != null)
				{
					dependence.Dispose();
					dependence = null;
				}
				event_interface.Dispose();
				echo.Dispose();
				host = null;
			}

			public override string ToString()
			{
				return ("EventListener[" + event_interface.Address + "]");
			}

			public void refresh()
			{
			}
		}

		/// <summary>
		/// Built with a callback that disposes an item, and sources are registered through
		/// subscribe.
		/// </summary>
		private readonly SubscriptionList<EventSource> sources;
		private readonly SubscriptionList<iEventListener> listeners;
		/// <summary>
		/// An admin-level system user is passed to RemoteInterfaceFactory for every source
		/// interface.
		/// </summary>
		private readonly iUser user = new SystemUser(new UDDB.AccessLevel(UDDB.AccessLevel.eLevel.Admin));

		/// <summary>
		/// The filter hides Trace output, such as parse errors and message dumps, until someone
		/// changes it. The ticker hook registered here is removed in Dispose.
		/// </summary>
		public EventPreprocessorV2(iVirtualNet net, iLogNode parent = null)
		{
			Net = net;
			Logger = new LogNode(parent, "EventProcessor");
			Logger.Filter = eLogType.Info | eLogType.Warn | eLogType.Error;
			sources = new SubscriptionList<EventSource>(x => x.Dispose());
			listeners = new SubscriptionList<iEventListener>(null);
			NetManager.Instance.Ticker.TickEvent += TickerOnTickEvent;
		}


		public iVirtualNet Net { get; private set; }

		/// <summary>
		/// Throws NetException for an unknown vid or for a device without an EVENT interface. The
		/// source enters the list before init so that init receives its removal token.
		/// </summary>
		public EventSource addSource(iNetAddress addr, string title, ushort vid)
		{
			Desc.iDevice device = Net.Library.getDevice(vid);
			if (device == null)
			{
				throw new NetException("Неизвестное устройство. VID:" + vid);
			}

			Desc.iInterface ife_desc = device.getInterface(WellKnownStuff.getInterfaceID(WellKnownInterface.Event));
			if (ife_desc == null)
			{
				throw new NetException("Устройство не поддерживает интерфейс EVENT.");
			}

			iRemoteClientInterface event_interface = RemoteInterfaceFactory.create(
				Net.MasterHub, addr, vid, WellKnownStuff.getInterfaceID(WellKnownInterface.Event),
				user);


			if (ife_desc == null)
			{
				throw new NetException("Что-то пошло не так.");
			}

			EventSource s = new EventSource(this);
			IDisposable dep = sources.subscribe(s);
			s.init(event_interface, title, dep);
			return s;
		}

		public IDisposable subscribe(iEventListener lst)
		{
			if (lst == null)
			{
				throw new ArgumentNullException("lst");
			}
			return listeners.subscribe(lst);
		}

		public IEnumerable<EventSource> Sources
		{
			get { return sources; }
		}

		/// <summary>
		/// Returns the first source whose path matches; sources with a null Path are skipped.
		/// </summary>
		public EventSource getSource(NetPath virtual_path)
		{
			return sources.findFirst(item => item.Path != null && item.Path.Equals(virtual_path));
		}

		public EventSource getSource(string name)
		{
			return sources.findFirst(item => item.Name == name);
		}


		/// <summary>
		/// A null msg means a state-change notification, so the same listener list receives
		/// stateChanged instead of incomingMessage.
		/// </summary>
		public void _internalEvent(EventSource es, Message msg)
		{
			if (msg == null)
			{
				foreach (var l in listeners)
				{
					l.stateChanged(es);
				}
			}
			else
			{
				foreach (var l in listeners)
				{
					l.incomingMessage(es, msg);
				}
			}
		}

		/// <summary>
		/// Zero-length ticks are skipped.
		/// </summary>
		private void TickerOnTickEvent(int deltaTime)
		{
			if (deltaTime == 0)
			{
				return;
			}

			foreach (var s in Sources)
			{
				s.tick(deltaTime);
			}
		}


		/// <summary>
		/// The args tuple carries the stamp, src_dir and args fields. A missing stamp gives the
		/// current Clock.Ticks, and a missing src_dir gives -1. The display text comes from the
		/// event title, interpolated with the '$'-separated args text.
		/// </summary>
		private static Message makeMessage(Tuple args, Func<string, iType> type_resolver = null)
		{
			Message msg = new Message();

			Instance stamp = args.getItem("stamp");
			Instance src_dir = args.getItem("src_dir");
			Instance _args = args.getItem("args");

			EnumTypeItem event_id = ((EnumInstance)_args.getItem("event_id")).EnumItem;
			BitfieldInstance attr = (BitfieldInstance)_args.getItem("attr");

			msg.timestamp = stamp == null ? Clock.Ticks : UrbClock.urbTime2Native((uint)(int)stamp.Value).Ticks;
			msg.device_sn = _args.Value.sender_sn;
			msg.msg_class = (eMessageClass)(int)_args.Value.class_id.Value;

			msg.id = (int)event_id.Value;

			msg.attr = (uint)attr.BitfieldValue;

			msg.args = _args.Value.text;


			msg.vid = _args.Value.sender_vid;

			msg.source_direction = src_dir==null?((sbyte)-1):((sbyte)(int)src_dir.Value);


			msg.desc = (event_id.Text);

			msg.text = (interpolate(event_id.Title, msg.args, event_id,type_resolver));
			msg.tags = (attr);

			return msg;
		}

		public iLogNode Logger { get; private set; }

		/// <summary>
		/// Fills "{n}" and "{n:Type}" placeholders with the nth '$'-separated argument. For
		/// example, the title "Door {0} at {1}" with text "3$#lobby" gives "Door 3 at " followed by
		/// the string-table entry for "lobby", or by "lobby" itself when the lookup fails.
		/// </summary>
		private static string interpolate(string title, string event_text, iEntity desc = null, Func<string, iType> type_resolver = null)
		{
			// An empty title returns the raw argument text, '$' separators included.
			if (string.IsNullOrEmpty(title))
			{
				return event_text;
			}

			//разобрать текст аргументов на массив
			var args = string.IsNullOrEmpty(event_text) ? new string[0] : event_text.Split('$');

			//перебрать нотацию, и разбить на элементы
			StringBuilder result = new StringBuilder();

			for (int i = 0; i < title.Length; i++)
			{
				if (title[i] != '{')
				{
					result.Append(title[i]);
				}
				else
				{
					//Дошли до конца нотации - выходим
					if (i + 1 == title.Length)
					{
						break;
					}

					//Находим конец
					int ni = title.IndexOf('}', i + 1);
					// An unmatched '{' stops processing and drops the rest of the title, so "A {0
					// B" yields "A ".
					if (ni < 0) break;
					var substr = title.Substring(i + 1, ni - i - 1);
					i = ni;

					//Парсим
					string ex = substr;
					iType this_type = null;
					int j;
					string input, input_type_name;
					// The test j > 0 ignores a colon at position 0. For "{:X}", the whole text
					// then fails int.TryParse and nothing is appended.
					if ((j = substr.IndexOf(':')) > 0)
					{
						ex = substr.Substring(0, j);
						input_type_name = substr.Substring(j + 1);
						if (type_resolver != null)
						{
							this_type = type_resolver(input_type_name);
						}
					}
					int ci;
					// A non-numeric or out-of-range index appends nothing; for example, "{5}" with
					// two arguments adds an empty string.
					if (int.TryParse(ex, out ci))
					{
						if (ci >= 0 && ci < args.Length)
						{
							input = args[ci];

							//Если тип найден - пытаемся резолвить

							if (this_type != null)
							{
								// Numeric input is matched against element values, other input
								// against element names, and unmatched input stays raw. For
								// example, "2" with an element of value 2 titled "Open" becomes
								// "Open".
								if (this_type.MetaType == eMetaType.Enum)
								{
									EnumType et = (EnumType)this_type;
									//Это либо число, либо строка
									long v;
									if (long.TryParse(input, out v))
									{
										//Это число, резолвим как число
										foreach (var el in et.Elements)
										{
											if (el.Value == v)
											{
												input = el.Title;
												break;
											}
										}
									}
									else
									{
										//Резолвим как имя
										foreach (var el in et.Elements)
										{
											if (el.Name == input)
											{
												input = el.Title;
												break;
											}
										}
									}
								}
							}
							else
							{
								//Тип не найден, пытаемся резолвить в текст

								if (!string.IsNullOrEmpty(input) && input[0] == '#' && desc != null)
								{
									string tmp;
									if (StringTable.tryResolve(desc, input.Substring(1), out tmp, true))
									{
										input = tmp;
									}
									else
									{
										input = input.Substring(1);
									}
								}
							}
							result.Append(input);
						}
					}
				}
			}

			return result.ToString();
		}

		/// <summary>
		/// The ticker is unhooked first so that no tick runs while sources are being disposed.
		/// Repeated disposal of a source is harmless because of its own guard.
		/// </summary>
		public void Dispose()
		{
			//ok! сливаем все коннекты
			NetManager.Instance.Ticker.TickEvent -= TickerOnTickEvent;
			//Отстреливаем всех подписчиков
			listeners.clear();
			//Отстреливаем все источники
			foreach (var s in sources)
			{
				s.Dispose();
			}
			sources.clear();
		}
	}
}

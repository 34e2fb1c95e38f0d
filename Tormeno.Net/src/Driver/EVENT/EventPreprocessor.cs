/*
 * Receives events from remote EVENT interfaces and turns each one into a Message passed to a
 * caller-supplied listener. subscribe checks or fetches the interface, creates a Subscriptor, adds
 * it to a SubscriptionList whose removal callback disposes it, and then calls init. init binds the
 * "TranslationEchoID" and "Enable" properties and attaches one handler to both the "Event" and
 * "EchoEvent" items. Setting EnableTranslation sends the echo-id request, and if that request
 * fails, the error callback falls back to writing the "Enable" property. Each incoming event is
 * filtered by sender path, parsed by makeMessage (which fills the title template through
 * interpolate), handed to the listener and replied to.
 */
using System;
using System.Text;
using System.IO;

using Tormeno.Net;
using Tormeno.Net.Desc;
using Tormeno.Net.Libs;
using Tormeno.Net.Log;
using Tormeno.Net.Proto;
using Tormeno.Net.FrontEnd;

namespace Tormeno.Net.Driver.EVENT
{
    [Obsolete("Use EventPreprocessorV2 Luke!")]
    public class EventPreprocessor : iLogger
    {
        /// <summary>
        /// One subscription to one client interface; init must run before the other members,
        /// because the interface and both property bindings are assigned there.
        /// </summary>
        public class Subscriptor : IDisposable
        {
            /// <summary>
            /// Used as the non-null tag for an enable request; the property callbacks treat tag !=
            /// null as enabling and null as disabling.
            /// </summary>
            private const string dummy_object = "On";
            private readonly EventPreprocessor host;
            private iRemoteClientInterface event_interface;
            /// <summary>
            /// Handle returned when this subscriptor was added to the host's list; it is disposed
            /// together with the subscriptor.
            /// </summary>
            private IDisposable dependece;
            private iPropertyRequest enable_property;
            private iPropertyRequest get_echo_id_property;
            private bool enabled;
            private readonly iEchoSubscriber echo;

            public Subscriptor(EventPreprocessor host)
            {
                this.host = host;
                enabled = false;
                // Each subscriptor owns its own echo subscriber from the master hub and disposes
                // it in Dispose.
                echo = host.Net.MasterHub.Echo.createSubscriber();
            }

            /// <summary>
            /// Null for non-mail addresses, which getSubscriptor relies on to skip such
            /// subscriptors; it reads event_interface, so it is usable only after init.
            /// </summary>
            public NetPath SenderPath { get { return event_interface.Address.IsMail ? ((MailAddress)event_interface.Address).Path : null; } }
            public Action<iRemoteClientInterface, Message> Listener { get; private set; }

            public void init(iRemoteClientInterface ifc, Action<iRemoteClientInterface, Message> action, IDisposable dep)
            {
                this.Listener = action;
                this.event_interface = ifc;
                this.dependece = dep;

                // Бинды на системные свойства
                get_echo_id_property = ifc.get("TranslationEchoID",
                    (_host, value, tag) =>
                    {
                        // The tag is whatever was passed to send: dummy_object when enabling, null
                        // when disabling, so a non-null tag means the reply value carries the echo
                        // id to subscribe to.
                        if (tag != null) // Успешное включение
                        {
                            int echo_id = value.Value;
                            echo.subscribe(echo_id);
                            host.Logger.write(this, eLogType.Info, "Subscribe to event translation, echo:" + echo_id);
                            return;
                        }
                        // On a disable request, the echo id in the reply value is the one to
                        // unsubscribe from.
                        echo.unsubscribe((int)value.Value);
                        host.Logger.write(this, eLogType.Info, "Unsubscribe from event translation");
                    },
                    (_host, errSide, rc, tag) =>
                    {
                        // Old-style контроллер
                        host.Logger.write(this, eLogType.Info, "Echo translation not supported, try old-style controler");
                        // Fallback mirrors the requested state onto "Enable", "On" when enabling
                        // and "Off" otherwise, and forwards the same tag so Enable's callbacks log
                        // the matching state.
                        enable_property.Value.parse(tag != null ? dummy_object : "Off");
                        enable_property.send(tag);
                    });
                enable_property = ifc.set("Enable",
                    (_host, value, tag) =>
                    {
                        host.Logger.write(this, eLogType.Info, tag != null ? "Event translation enabled" : "Event translation disabled");
                    },
                    (_host, errSide, rc, tag) =>
                    {
                        host.Logger.write(this, eLogType.Info, "Control of event translation failed, rc:" + rc);
                    });

                var eh = ifc.Interface.Events.getItem("Event");
                eh.Event = (handle) =>
                {
                    // For mail addresses, an event whose session sender path differs from the
                    // interface path is acknowledged but not delivered; other address kinds are
                    // not filtered.
                    if (ifc.Address.IsMail && !handle.Session.Sender.Path.TrueEquals(((MailAddress)ifc.Address).Path))
                    {
                        handle.Event.reply(handle);
                        return;
                    }
                    Message msg;
                    try
                    {
                        var device = handle.Event.Interface.Library;
                        // Looks up the sending device's Private interface by sender_vid; its types
                        // let interpolate resolve "{n:Type}" placeholders, and the resolver yields
                        // null when that interface is absent.
                        var ifc_desc = device.getInterface((int)handle.Args.Value.args.sender_vid, WellKnownStuff.getInterfaceID(WellKnownInterface.Private));
                        msg = makeMessage(handle.Args, (type_name) =>
                            {
                                if (ifc_desc != null)
                                    return ifc_desc.Types.getItem(type_name);
                                return null;
                            });
                    } catch(Exception error)
                    {
                        // A parse failure is logged only at Trace level and the event is
                        // acknowledged, so the listener never sees a malformed event.
                        host.Logger.write(this, eLogType.Trace, "Ошибка при разборе события: " + error);
                        handle.Event.reply(handle);
                        return;
                    }
                    // Checks the filter first so the message is not formatted when tracing is off.
                    if (host.Logger.Filter.HasFlag(eLogType.Trace))
                        host.Logger.write(this, eLogType.Trace, msg.ToString());
                    Listener(event_interface, msg);
                    handle.Event.reply(handle);
                };
                // EchoEvent shares the same handler, so both delivery paths produce identical
                // messages and replies.
                ifc.Interface.Events.getItem("EchoEvent").Event = eh.Event;
            }

            public bool EnableTranslation
            {
                get { return enabled; }
                set
                {
                    // No request is sent when the state is unchanged; enabled is updated right
                    // after send, before any reply arrives.
                    if (enabled == value)
                        return;
                    get_echo_id_property.send(value ? dummy_object : null);
                    enabled = value;
                }
            }

            /// <summary>
            /// A non-null enable_property marks a live subscriptor, so a second Dispose does
            /// nothing. EnableTranslation is cleared first so the disable request is sent while the
            /// properties still exist.
            /// </summary>
            public void Dispose()
            {
                if (enable_property != null)
                {
                    EnableTranslation = false;

                    enable_property.Dispose(); enable_property = null;
                    get_echo_id_property.Dispose(); get_echo_id_property = null;
                    if (dependece != null)
                    {
                        dependece.Dispose();
                        dependece = null;
                    }
                    Listener = null;
                    event_interface.Dispose();
                    echo.Dispose();
                }
            }

            public override string ToString()
            {
                return "EventListener[" + event_interface.Address + "]";
            }

            /// <summary>
            /// Re-sends the request for the current state without changing enabled.
            /// </summary>
            public void refresh()
            {
                get_echo_id_property.send(EnableTranslation ? dummy_object : null);
            }
        }

        /// <summary>
        /// Owns every live subscriptor; removal disposes the item through the callback given in the
        /// constructor.
        /// </summary>
        private readonly SubscriptionList<Subscriptor> subscriptors;

        public EventPreprocessor(iVirtualNet net, iLogNode parent = null)
        {
            this.Net = net;
            this.Logger = new LogNode(parent, "EventProcessor");
            // The default filter excludes Trace, so parse errors and message dumps stay hidden
            // unless the filter is widened.
            this.Logger.Filter = eLogType.Info | eLogType.Warn | eLogType.Error;
            subscriptors = new SubscriptionList<Subscriptor>((item) => item.Dispose());
        }
        public iVirtualNet Net { get; private set; }

        /// <summary>
        /// Подписаться на события от клиентского интерфейса
        /// </summary>
        /// <param name="device"></param>
        /// <param name="listener"></param>
        /// <returns></returns>
        public Subscriptor subscribe(iRemoteDevice device, Action<iRemoteClientInterface, Message> listener)
        {
            // A null interface means the device does not expose EVENT, and an exception is thrown
            // before any subscriptor exists.
            var ifc = device.getClientInterface(WellKnownStuff.getInterfaceID(WellKnownInterface.Event), device.Map.Net.MasterHub, SystemUser.Instance);
            if (ifc == null)
                throw new NetException("Устройство не поддерживает интерфейс EVENT.");

            var src = new Subscriptor(this);
            // The subscriptor is added to the list before init so that the returned handle can be
            // passed into init.
            var dep = subscriptors.subscribe(src);
            src.init(ifc, listener, dep);

            return src;
        }

        /// <summary>
        /// Подписаться на события непосредственно от сервисного интерфейса
        /// </summary>
        /// <param name="ifc"></param>
        /// <param name="listener"></param>
        /// <returns></returns>
        public Subscriptor subscribe(iRemoteClientInterface ifc, Action<iRemoteClientInterface, Message> listener)
        {
            // Rejects any interface whose description ID is not the EVENT interface ID.
            if (ifc.Interface.Description.ID != WellKnownStuff.getInterfaceID(WellKnownInterface.Event))
                throw new NetException("Интерфейс должен быть типа EVENT, а у вас " + ifc.Interface.Description.Name);

            var src = new Subscriptor(this);
            var dep = subscriptors.subscribe(src);
            src.init(ifc, listener, dep);

            return src;
        }

        public Subscriptor getSubscriptor(NetPath virtual_path)
        {
            // Returns the first subscriptor whose mail sender path equals the given path;
            // subscriptors with non-mail addresses never match.
            return subscriptors.findFirst((item) => item.SenderPath != null && item.SenderPath.Equals(virtual_path));
        }

        #region Утилиты

        #region Makemessage
        /// <summary>
        /// Создать меседж из события
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private static Message makeMessage(
            Desc.Tuple args, 
            Func<string,iType> type_resolver = null)
        {
            // "stamp" and "src_dir" are optional, while "args" with its "event_id" and "attr"
            // items must be present for the casts to succeed.
            Message res = new Message();
            Instance args_stamp = args.getItem("stamp");
            Instance args_src_dir = args.getItem("src_dir");
            Instance args_user_args = args.getItem("args");
            EnumTypeItem args_id = ((EnumInstance)args_user_args.getItem("event_id")).EnumItem;
            BitfieldInstance args_attr = (BitfieldInstance)args_user_args.getItem("attr");

            // Without a stamp, the current clock is used; otherwise the stamp is converted from
            // urb time to native ticks.
            res.timestamp = args_stamp == null ?
                Clock.Ticks :
                Gears.UrbClock.urbTime2Native((uint)(int)args_stamp.Value).Ticks;
            res.device_sn = args_user_args.Value.sender_sn;
            res.msg_class = (eMessageClass)(int)args_user_args.Value.class_id.Value;
            res.id = (int)args_id.Value;
            res.attr = (uint)args_attr.BitfieldValue;
            res.args = args_user_args.Value.text;
            res.vid = args_user_args.Value.sender_vid;
            // A missing src_dir is stored as -1.
            res.source_direction = (sbyte)(args_src_dir == null ? -1 : (int)args_src_dir.Value);
            res.desc = args_id.Text;
            // The text comes from the event enum item's Title, used as a template and filled from
            // the '$'-separated argument string.
            res.text = interpolate(args_id.Title, res.args, args_id, type_resolver);
            res.tags = args_attr;
            return res;
        }

        /// <summary>
        /// Expands "{n}" and "{n:Type}" placeholders with the n-th '$' part. Example: title "Door
        /// {0} is {1:State}", text "3$1", State element with value 1 titled "open": parts are
        /// ["3","1"], {0} gives "3", and {1:State} parses 1 and matches that element, giving "Door
        /// 3 is open".
        /// </summary>
        private static string interpolate(
            string title,
            string event_text,
            iEntity desc = null,
            Func<string, iType> type_resolver = null)
        {
            // An empty title returns the raw event text unchanged.
            if (String.IsNullOrEmpty(title))
                return event_text;
            // With empty text there are no parts, so every placeholder expands to nothing.
            string[] parts = String.IsNullOrEmpty(event_text) ?
                new string[0] :
                event_text.Split('$');
            var buf = new StringBuilder();
            for (int i = 0; i < title.Length; i++)
            {
                if (title[i] != '{')
                {
                    buf.Append(title[i]);
                    continue;
                }
                // An unterminated '{' stops the scan, and the text built so far is returned
                // without the rest of the title.
                if (i + 1 == title.Length)
                    break; // Bad title
                var closing_idx = title.IndexOf('}', i + 1);
                if (closing_idx < 0)
                    break; // Bad title
                var var_name = title.Substring(i + 1, closing_idx - i - 1);
                // i now points at the closing brace; the loop increment moves past it.
                i = closing_idx; // починили индекс

                var var_desc = var_name;
                iType target_type = null;
                int idx;
                int semicolumn_idx;
                string part;
                // Only a colon after the first character splits off a type name; a leading colon
                // leaves a name that fails the index parse, so nothing is appended.
                if ((semicolumn_idx = var_name.IndexOf(':')) > 0)
                {
                    var_desc = var_name.Substring(0, semicolumn_idx);
                    var type_name = var_name.Substring(semicolumn_idx + 1);
                    if (type_resolver != null)
                        target_type = type_resolver(type_name);
                }

                // Placeholders with a non-numeric or out-of-range index are dropped silently.
                if (int.TryParse(var_desc, out idx) && idx >= 0 && idx < parts.Length)
                {
                    part = parts[idx];
                    if (target_type != null)
                    {
                        if (target_type.MetaType == eMetaType.Enum)
                        {
                            var type = (EnumType)target_type;
                            long value;
                            // A numeric part is matched by element value, any other part by
                            // element name; with no match the raw part is kept.
                            if (long.TryParse(part, out value))
                            {
                                foreach (var element in type.Elements)
                                    if (element.Value == value)
                                    {
                                        part = element.Title;
                                        break;
                                    }
                            } else 
                                foreach (var element in type.Elements)
                                    if (element.Name == part)
                                    {
                                        part = element.Title;
                                        break;
                                    }
                        }
                    }
                    else
                        if (!String.IsNullOrEmpty(part) && part[0] == '#' && desc != null)
                        {
                            // Попытка заменить на строку из стринг-таблицы
                            string table_str;
                            // A '#' prefix on an untyped part requests a string-table lookup
                            // through desc; on failure only the '#' is removed.
                            if (Desc.Attribute.StringTable.tryResolve(desc, part.Substring(1), out table_str, true))
                                part = table_str;
                            else
                                part = part.Substring(1); // Упустим хотя бы '#'
                        }

                    buf.Append(part);
                }
            }
            return buf.ToString();
        }
        #endregion

        #endregion

        /// <summary>
        /// Created in the constructor as a child node named "EventProcessor".
        /// </summary>
        public iLogNode Logger { get; private set; }

    }
}

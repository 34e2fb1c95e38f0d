// Stand-in for the devices on the network (not rebuilt here): one interface of a stand-in device,
// answered from its description.
using System;
using System.Collections.Generic;
using Tormeno.Net;
using Tormeno.Net.Desc;
using Tormeno.Net.FrontEnd;
using Tuple = Tormeno.Net.Desc.Tuple;

namespace Devices
{
    /// <summary>
    /// Answers every property and method of one server interface from the description: a property
    /// read gives the last value written (at first the default instance of its type), a write stores
    /// the value, a method replies with the value set for it (at first a default instance of its
    /// reply type); each call is reported with its arguments (Called). A driver installed afterwards
    /// takes over the elements it serves.
    /// </summary>
    public class DescribedInterface
    {
        private readonly Dictionary<string, Instance> values = new Dictionary<string, Instance>();

        public DescribedInterface(iVirtualDevice device, iServerInterface server)
        {
            Device = device;
            Server = server;
            foreach (var p in server.Properties.Items)
            {
                var name = p.Description.Name;
                p.Get = h =>
                {
                    Instance v;
                    if (values.TryGetValue(name, out v))
                        h.Value.copyFrom(v);
                    h.Property.reply(h);
                };
                p.Set = h =>
                {
                    store(name, h.Value.clone());
                    h.Property.reply(h);
                };
            }
            foreach (var m in server.Methods.Items)
            {
                var name = m.Description.Name;
                m.Call = h =>
                {
                    Called?.Invoke(name, h.Args);
                    Instance v;
                    if (values.TryGetValue(name, out v))
                        h.RetValue.copyFrom(v);
                    h.Method.reply(h);
                };
            }
        }

        public iVirtualDevice Device { get; }

        public iServerInterface Server { get; }

        /// <summary>Raised on each write: a remote set or a script's set.</summary>
        public event Action<string, Instance> Written;

        /// <summary>Raised on each method call with its arguments, before the reply.</summary>
        public event Action<string, Tuple> Called;

        /// <summary>
        /// Sets a property's value or a method's reply from its text (the type's text form, e.g.
        /// 300 or {a:5, b:300}; fields left out keep their last value). Returns false when the
        /// interface has no such property or method.
        /// </summary>
        public bool set(string name, string text)
        {
            var prop = Server.Description.Properties.getItem(name);
            var type = prop != null ? prop.Type : Server.Description.Methods.getItem(name)?.RetType;
            if (type == null)
                return false;
            Instance v;
            v = values.TryGetValue(name, out v) ? v.clone() : type.instantiate();
            v.parse(text);
            store(name, v);
            return true;
        }

        /// <summary>The last value stored under the name, or null.</summary>
        public Instance get(string name)
        {
            Instance v;
            return values.TryGetValue(name, out v) ? v : null;
        }

        /// <summary>
        /// Raises an event with its arguments given as text, e.g. (level: 5), to dest. Returns false
        /// when the interface has no such event.
        /// </summary>
        public bool raise(string name, string args, iNetAddress dest)
        {
            var eve = Server.Events.getItem(name);
            var req = eve?.createRequest(SystemUser.Instance, dest, Device.Card.VID);
            if (req == null)
                return false;
            if (!string.IsNullOrEmpty(args))
                req.Args.parse(args);
            req.send();
            return true;
        }

        public void store(string name, Instance v)
        {
            values[name] = v;
            Written?.Invoke(name, v);
        }
    }
}

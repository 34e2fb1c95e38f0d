using System;
using System.Collections.Generic;
using Tormeno.Net.Desc;

namespace Tormeno.Net.Service.Diag.Model
{
    /// <summary>
    /// The diagnostic description of a device with a DIAG interface. Each channel is an enum of
    /// the device marked #DIAG.Channel(id); its items are the causes (item value = cause id). A
    /// cause's #DIAG.Arg(type) names its argument type and #DIAG.Attr(name, ...) the bits of the
    /// device's Attr bitfield it starts with. Description errors go to the library's log.
    /// </summary>
    public class Device
    {
        public const string Prefix = "DIAG";
        public const string AttrTypeName = "Attr";

        private readonly Dictionary<int, Channel> channels = new Dictionary<int, Channel>();

        public Device(Library lib, iDevice desc)
        {
            Library = lib;
            Description = desc;
            Name = desc.Name;
            Title = desc.Title;
            Text = desc.Text;
            Private = desc.Attributes?.reverse_search(Prefix, "Private") != null;

            AttrBitfieldType = findType(AttrTypeName) as BitfieldType;

            foreach (var ifc in desc.Interfaces)
            {
                foreach (var t in ifc.Types.Items)
                {
                    var et = t as EnumType;
                    var attr = et?.Attributes?.reverse_search(Prefix, "Channel");
                    if (attr == null) continue;
                    int id;
                    if (!int.TryParse(attr.getArg(0, "id"), out id))
                    {
                        lib._addLoadingException(new DiagnosticException("У канала " + et.Name + " не задан номер (#DIAG.Channel(id))") { Device = this });
                        continue;
                    }
                    if (channels.ContainsKey(id))
                    {
                        lib._addLoadingException(new DiagnosticException("Номер канала " + id + " занят каналом " + channels[id].Name) { Device = this });
                        continue;
                    }
                    channels.Add(id, new Channel(this, ifc, et, id));
                }
            }
        }

        public Library Library { get; }
        public iDevice Description { get; }
        public string Name { get; }
        public string Title { get; }
        public string Text { get; }

        /// <summary>
        /// The device's diagnostics are private (#DIAG.Private): opening them needs its own permission.
        /// </summary>
        public bool Private { get; }

        /// <summary>
        /// The Attr bitfield of the device (its own, else the DIAG interface's).
        /// </summary>
        public BitfieldType AttrBitfieldType { get; }

        public IReadOnlyDictionary<int, Channel> Channels { get { return channels; } }

        /// <summary>
        /// A type of the device by name: its own interfaces first (the private one last wins),
        /// then the DIAG interface.
        /// </summary>
        public iType findType(string name, iInterface first = null)
        {
            var t = first?.Types.getItem(name);
            if (t != null) return t;
            foreach (var ifc in Description.Interfaces)
            {
                t = ifc.Types.getItem(name);
                if (t != null) return t;
            }
            return Library.DeviceLibrary.getInterface(0, WellKnownStuff.getInterfaceID(WellKnownInterface.Diag))?.Types.getItem(name);
        }

        public override string ToString() { return Name; }
    }

    /// <summary>
    /// A diagnostic channel: one #DIAG.Channel enum of the device.
    /// </summary>
    public class Channel
    {
        private readonly List<Cause> causes = new List<Cause>();
        private readonly Dictionary<int, Cause> causes_dict = new Dictionary<int, Cause>();

        public Channel(Device dev, iInterface ifc, EnumType type, int id)
        {
            Device = dev;
            Interface = ifc;
            Type = type;
            ID = id;
            foreach (var item in type.Elements)
            {
                try
                {
                    var c = new Cause(this, item);
                    if (causes_dict.ContainsKey(c.ID))
                        throw new Exception("Номер причины " + c.ID + " повторяется");
                    causes_dict.Add(c.ID, c);
                    causes.Add(c);
                }
                catch (Exception e)
                {
                    dev.Library._addLoadingException(new DiagnosticException(item.Name + ": " + e.Message) { Device = dev, Channel = this });
                }
            }
        }

        public Device Device { get; }
        public iInterface Interface { get; }
        public EnumType Type { get; }
        public int ID { get; }
        public string Name { get { return Type.Name; } }
        public string Title { get { return Type.Title; } }
        public IReadOnlyList<Cause> Causes { get { return causes; } }
        public IReadOnlyDictionary<int, Cause> CausesDict { get { return causes_dict; } }

        public override string ToString() { return Device.Name + "." + Name; }
    }

    /// <summary>
    /// A diagnostic cause: one item of a channel's enum.
    /// </summary>
    public class Cause
    {
        public Cause(Channel ch, EnumTypeItem item)
        {
            Channel = ch;
            Type = item;
            ID = (int)item.Value;

            var arg = item.Attributes?.reverse_search(Device.Prefix, "Arg");
            if (arg != null)
            {
                var tname = arg.getArg(0, "type");
                ArgType = ch.Device.findType(tname, ch.Interface);
                if (ArgType == null)
                    throw new Exception("Не найден тип аргумента " + tname);
            }

            var attrs = item.Attributes?.reverse_search(Device.Prefix, "Attr");
            if (attrs != null)
            {
                if (ch.Device.AttrBitfieldType == null)
                    throw new Exception("Не найден тип Attr для #DIAG.Attr");
                var set = new AttrSet(new Attributes(ch.Device.AttrBitfieldType));
                for (int i = 0; i < attrs.ArgsCount; i++) set.add(attrs[i].Value);
                DefaultAttrValue = set.BitSet;
            }
        }

        public Channel Channel { get; }
        public EnumTypeItem Type { get; }
        public int ID { get; }
        public string Name { get { return Type.Name; } }
        public string Title { get { return Type.Title; } }
        public string Text { get { return Type.Text; } }
        public string FullName { get { return Channel.Device.Name + "." + Channel.Name + "." + Name; } }

        /// <summary>
        /// Type of the cause's argument; null when the cause has none.
        /// </summary>
        public iType ArgType { get; }

        /// <summary>
        /// The Attr bits the cause starts with.
        /// </summary>
        public uint DefaultAttrValue { get; }

        public override string ToString() { return FullName; }
    }

    /// <summary>
    /// #DiagLink(device, channel, cause[, timer: ms][, mapper: table]) on a diagnostic symbol
    /// node: links the node to a cause; "device.channel.cause" may stand as one argument.
    /// </summary>
    public static class LinkAttr
    {
        public const string Name = "DiagLink";

        public static bool tryApply(Tormeno.UDDB.Attribute attr, Action<string, string, string, int?, string> apply)
        {
            if (!string.Equals(attr.Name, Name, StringComparison.OrdinalIgnoreCase)) return false;
            string dev = attr.getArg2(0, "device", "dev");
            string channel = attr.getArg2(1, "channel");
            string cause = attr.getArg2(2, "cause");
            if (dev != null && channel == null && cause == null)
            {
                var parts = dev.Split('.');
                if (parts.Length != 3) throw new ArgumentException("#" + Name + ": ожидается device.channel.cause, а не " + dev);
                dev = parts[0]; channel = parts[1]; cause = parts[2];
            }
            if (dev == null || channel == null || cause == null)
                throw new ArgumentException("#" + Name + ": не заданы устройство, канал и причина: " + attr);
            int? timer = null;
            var ts = attr.getArg("timer");
            if (ts != null) timer = int.Parse(ts);
            apply(dev, channel, cause, timer, attr.getArg("mapper"));
            return true;
        }
    }
}

// Stand-in for the devices on the network: the commands a script adds to NetConsole's (NetBuilder's)
// to drive the stand-in devices (set a value, raise an event) and to read a device's property.
using Tormeno.Net;
using Tormeno.Net.Desc;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Gears.Cons;
using Tuple = Tormeno.Net.Desc.Tuple;

namespace Devices
{
    public static class ScriptCommands
    {
        public static void register(NetBuilder builder)
        {
            // SET
            var set = new Command("set", Types.String, "Set a property's value (or a method's reply) of a stand-in device");
            set.addArg("path", Types.String, null, "Virtual path of the device");
            set.addArg("interface", Types.String, null, "Interface name");
            set.addArg("name", Types.String, null, "Property or method name");
            set.addArg("value", Types.String, null, "Value in text form, e.g. \"300\" or \"{a:5, b:300}\"");
            set.Executor = (cmd, args, result, onComplete) =>
            {
                var ifc = find(builder, args, onComplete);
                if (ifc == null)
                    return true;
                string name = args.getItem("name").Value;
                if (!ifc.set(name, (string)args.getItem("value").Value))
                {
                    onComplete(-1, null, "Unknown property or method: " + name);
                    return true;
                }
                result.Value = name + " set";
                onComplete(0, result, null);
                return true;
            };

            // RAISE
            var raise = new Command("raise", Types.String, "Raise an event of a stand-in device");
            raise.addArg("path", Types.String, null, "Virtual path of the device");
            raise.addArg("interface", Types.String, null, "Interface name");
            raise.addArg("name", Types.String, null, "Event name");
            raise.addArg("args", Types.String, string.Empty, "Event arguments in text form, e.g. \"(level: 5)\"");
            raise.addArg("dest", Types.String, string.Empty, "Address (path from the device, #echo); broadcast to all when empty");
            raise.Executor = (cmd, args, result, onComplete) =>
            {
                var ifc = find(builder, args, onComplete);
                if (ifc == null)
                    return true;
                string name = args.getItem("name").Value;
                string dest = args.getItem("dest").Value;
                var addr = string.IsNullOrEmpty(dest) ? (iNetAddress)AddressFactory.create(true, true, true, true) : AddressFactory.parse(dest);
                if (!ifc.raise(name, (string)args.getItem("args").Value, addr))
                {
                    onComplete(-1, null, "Unknown event: " + name);
                    return true;
                }
                result.Value = name + " raised";
                onComplete(0, result, null);
                return true;
            };

            // READ
            var read = new Command("read", null, "Read a property of a device on the map; the value is printed when it comes");
            read.addArg("path", Types.String, null, "Virtual path of the device");
            read.addArg("interface", Types.String, null, "Interface name");
            read.addArg("name", Types.String, null, "Property name");
            read.Executor = (cmd, args, result, onComplete) =>
            {
                if (builder.Net == null)
                {
                    onComplete(-1, null, "Unknown net. Use 'net <NetName>' command first.");
                    return true;
                }
                var path = new NetPath((string)args.getItem("path").Value);
                string ifc_name = args.getItem("interface").Value;
                string name = args.getItem("name").Value;
                var dev = builder.Net.Map.getDevice(path);
                if (dev == null)
                {
                    onComplete(-1, null, "Device not found on the map, path:" + path);
                    return true;
                }
                var ifc = RemoteInterfaceFactory.create(builder.Net.MasterHub, AddressFactory.create(path), dev.Card.VID, ifc_name, SystemUser.Instance);
                if (ifc == null)
                {
                    onComplete(-1, null, "Unknown interface: " + ifc_name);
                    return true;
                }
                string what = "read " + path + " " + ifc_name + "." + name;
                var req = ifc.get(name,
                    (r, value, tag) => builder.Cons.writeLine(what + " = " + value.render()),
                    (r, side, rc, tag) => builder.Cons.writeLine(what + " failed: " + side + " " + rc));
                if (req == null)
                {
                    onComplete(-1, null, "Unknown property: " + name);
                    return true;
                }
                req.send();
                onComplete(0, null, what + " sent");
                return true;
            };

            builder.Shell.registerCommand(set);
            builder.Shell.registerCommand(raise);
            builder.Shell.registerCommand(read);
        }

        /// <summary>The named interface of the stand-in device at the path, or null (reported).</summary>
        private static DescribedInterface find(NetBuilder builder, Tuple args, CommandCompleter onComplete)
        {
            if (builder.Net == null)
            {
                onComplete(-1, null, "Unknown net. Use 'net <NetName>' command first.");
                return null;
            }
            var path = new NetPath((string)args.getItem("path").Value);
            var device = StandIn.of(builder.Net.getDevice(path));
            if (device == null)
            {
                onComplete(-1, null, "No stand-in device at path " + path);
                return null;
            }
            string ifc_name = args.getItem("interface").Value;
            var ifc = device.getInterface(ifc_name);
            if (ifc == null)
                onComplete(-1, null, "Unknown interface: " + ifc_name);
            return ifc;
        }
    }
}

/*
 * Builds and inspects virtual networks through a text command shell. The constructor defines each
 * command with its arguments and an executor lambda, then registers them all with one Interpreter.
 * Every command except net and help reads the shared Net property, so net must run first; the
 * others then bind ports or devices, install drivers, trace traffic, print the map or subscribe to
 * device events on that net. The string execute overload runs one line and gathers the completion
 * callback's output into text plus a code. The stream overload runs a whole script, and tick polls
 * the console for one line per call. netWalker and mapWalker print the topology.
 */
using Tormeno.Net.Desc;
using Tormeno.Net.Driver.CPX;
using Tormeno.Net.Driver.EVENT;
using Tormeno.Net.Driver.Infra;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Gears.Cons;
using Tormeno.Net.Graph;
using System;
using System.Text;
using System.IO;
using Tuple = Tormeno.Net.Desc.Tuple;

namespace Tormeno.Net
{
    /// <summary>
    /// Holds the selected net, the interpreter and the console stream. The command lambdas capture
    /// this instance, so they read Net, Cons and EventProcessor when a command runs, not when it is
    /// built.
    /// </summary>
    public class NetBuilder : iSyncObject
    {
        /// <summary>
        /// Null until the net command succeeds. Every executor except net and help reports "Unknown
        /// net" while it is null.
        /// </summary>
        public iVirtualNet Net { get; set; }
        public Interpreter Shell { get; private set; }
        /// <summary>
        /// Built on the first event command from whatever Net is at that moment and never rebuilt,
        /// so a later net command leaves it tied to the earlier net.
        /// </summary>
        public EventPreprocessor EventProcessor { get; set; }     // экземпляр построителя цепочки обработки событий (инстлируется автоматом при попытке подписаться на события
        /// <summary>
        /// Turns a device id into a device, or null when the id is unknown; bind_device reports
        /// "Unknown device" on null.
        /// </summary>
        public Func<string, iVirtualDevice> DeviceFactory { get; set; }

        /// <summary>
        /// Cons is set before the commands are built, although they only read it later when they
        /// run.
        /// </summary>
        public NetBuilder(iTextStream st, Func<string, iVirtualDevice> deviceFactory = null )
        {
            Shell = new Interpreter();
            Cons = st;

            // The default factory looks the id up in the shared device library, wraps the
            // description in a VirtualDevice whose card takes the VID narrowed to 16 bits, and
            // returns null when the library has no entry.
            DeviceFactory = deviceFactory??((id) => {
                var dev = NetManager.Instance.DeviceLibrary.getDevice(id);
                if (dev != null) return new VirtualDevice(new DeviceCard((ushort)dev.VID), dev);
                return null;
            });


            // NET
            Command CommandNET = new Command( "net", Types.String, "Выбрать сеть" );
            CommandNET.addArg("netName", Types.String, null, "Название сети" );
            // Reuses a net of that name or creates it, so this command has no failure path and
            // always completes with code 0.
            CommandNET.Executor = new CommandExecutor((Command cmd, Tuple args, Instance result, CommandCompleter onComplete) => {
                string net_name = args.getItem(0).Value;
                Net = NetManager.Instance.getNet(net_name);
                if (Net == null)
                {
                    Net = NetManager.Instance.createNet(net_name);
                }
                result.Value = "Net '" + Net.Name + "' selected.";
                onComplete(0, result, null);
                return true;
            }
            );
            // BIND DEVICE
            Command CommandBindDevice = new Command( "bind_device", Types.String, "Подключить устройство" );
            CommandBindDevice.addArg("path",    Types.String, null, "Виртуальный путь до точки подключения");
            CommandBindDevice.addArg("devName", Types.String, null, "Имя подключаемого устройства");
            CommandBindDevice.addArg("backDir", Types.String, null, "Направление на устройстве через которое будет производиться подключение");

            CommandBindDevice.Executor = new CommandExecutor((Command cmd, Tuple args, Instance result, CommandCompleter onComplete) => {
                // The back direction is written in path syntax, and only the first element of that
                // parsed path is used as the direction number.
                NetPath path = new NetPath((String)args.getItem(0).Value);
                string devid = args.getItem(1).Value;
                int backDir = new NetPath((String)args.getItem(2).Value).Front;

                if (Net == null) {
                    onComplete(-1, null, "Unknown net. Use 'net <NetName>' command first." );
                    return true;
                }
                // The factory is only consulted after the net check, so an unknown device on a
                // missing net is reported as the net error.
                var device = DeviceFactory(devid);
                if (device == null)
                {
                    onComplete(-1, null, "Unknown device:"+ devid );
                    return true;
                }

                // The URB and NODE drivers are installed right after the bind call and before its
                // result is checked, so they are installed whatever the bind returns.
                eVirtualNetResult BindResult = Net.bind( path, device, backDir );
                VirtualDeviceStuff.installURBDriver(device);
                VirtualDeviceStuff.installNODEDriver(device);
                if( BindResult != eVirtualNetResult.Ok )
                {
                    onComplete((int)BindResult, null, "bind failed:"+ BindResult );
                    return true;
                }
                // Done only on success: the device's log is chained under the net's logger.
                device.Logger.Parent = Net.Logger;

                result.Value = "Device '" + devid + "' binded to net '" + Net.Name + "' by path " + path;
                onComplete(0, result, null);
                return true;
            }
            );

            // BIND SERIAL
            Command CommandBindSerialPort = new Command("bind_serial_port", Types.String, "Подключить порт RS-232");
            CommandBindSerialPort.addArg("path",   Types.String, null, "Виртуальный путь до точки подключения");
            CommandBindSerialPort.addArg("portID", Types.String, null, "Идентификатор порта. Например 'COM1'");
            // The priority is a u8 with default "127". It is read as int and narrowed to byte when
            // passed to the binder.
            CommandBindSerialPort.addArg("priority", Types.u8, "127", "Приоритет порта");

            CommandBindSerialPort.Executor = new CommandExecutor((Command cmd, Tuple args, Instance result, CommandCompleter onComplete) => {
                NetPath path = new NetPath((String)args.getItem(0).Value);
                string port_id = args.getItem(1).Value;
                int priority = (int)args.getItem(2).Value;

                if (Net == null)
                {
                    onComplete(-1, null, "Unknown net. Use 'net <NetName>' command first.");
                    return true;
                }

                eVirtualNetResult BindResult = VirtualNetStuff.bindSerialPort(Net, path, port_id, (byte)priority );
                if (BindResult != eVirtualNetResult.Ok)
                {
                    onComplete((int)BindResult, null, "bind failed:" + BindResult);
                    return true;
                }
                result.Value = "Serial port '" + port_id + "' binded to net '" + Net.Name + "' by path " + path;
                onComplete(0, result, null);
                return true;
            }
            );
            // BIND USB-HUB
            Command CommandBindUSBPort = new Command("bind_usb_port", Types.String, "Подключить USB-порт");
            CommandBindUSBPort.addArg("path", Types.String, null, "Виртуальный путь до точки подключения");
            // The empty default lets the port id be left out. The executor passes null for it, and
            // the message then shows empty quotes, for example "USB port ''".
            CommandBindUSBPort.addArg("portID", Types.String, string.Empty, "Идентификатор порта");
            CommandBindUSBPort.addArg("priority", Types.u8, "127", "Приоритет порта");

            CommandBindUSBPort.Executor = new CommandExecutor((Command cmd, Tuple args, Instance result, CommandCompleter onComplete) => {
                NetPath path = new NetPath((String)args.getItem(0).Value);
                string port_id = args.getItem(1).Value;
                int priority = (int)args.getItem(2).Value;

                if (Net == null)
                {
                    onComplete(-1, null, "Unknown net. Use 'net <NetName>' command first.");
                    return true;
                }

                // An empty id is turned into null here; any other text is passed on unchanged.
                eVirtualNetResult BindResult = VirtualNetStuff.bindUSBPort( Net, path, (port_id == string.Empty)? null: port_id, (byte)priority );
                if (BindResult != eVirtualNetResult.Ok)
                {
                    onComplete((int)BindResult, null, "bind failed:" + BindResult);
                    return true;
                }
                result.Value = "USB port '" + port_id + "' binded to net '" + Net.Name + "' by path " + path;
                onComplete(0, result, null);
                return true;
            }
            );
            // BIND UDP
            Command CommandBindUDPPort = new Command("bind_udp_port", Types.String, "Подключить UDP-порт");
            CommandBindUDPPort.addArg("path", Types.String, null, "Виртуальный путь до точки подключения");
            CommandBindUDPPort.addArg("portID", Types.String, null, "Идентификатор порта");
            CommandBindUDPPort.addArg("priority", Types.u8, "127", "Приоритет порта");

            CommandBindUDPPort.Executor = new CommandExecutor((Command cmd, Tuple args, Instance result, CommandCompleter onComplete) => {
                NetPath path = new NetPath((String)args.getItem(0).Value);
                string port_id = args.getItem(1).Value;
                int priority = (int)args.getItem(2).Value;

                if (Net == null)
                {
                    onComplete(-1, null, "Unknown net. Use 'net <NetName>' command first.");
                    return true;
                }

                // Same flow as the serial and USB commands: check the net, bind through
                // VirtualNetStuff, and report any result other than Ok as a failure code.
                eVirtualNetResult BindResult = VirtualNetStuff.bindUDPPort(Net, path, port_id, (byte)priority);
                if (BindResult != eVirtualNetResult.Ok)
                {
                    onComplete((int)BindResult, null, "bind failed:" + BindResult);
                    return true;
                }
                result.Value = "UDP port '" + port_id + "' binded to net '" + Net.Name + "' by path " + path;
                onComplete(0, result, null);
                return true;
            }
            );

            // UNBIND PORT
            Command CommandUnbindPort = new Command("unbind_port", Types.String, "Отключить порт");
            CommandUnbindPort.addArg("path", Types.String, null, "Виртуальный путь до точки отключения");

            CommandUnbindPort.Executor = new CommandExecutor((Command cmd, Tuple args, Instance result, CommandCompleter onComplete) => {
                NetPath path = new NetPath((String)args.getItem(0).Value);

                if( Net == null ) {
                    onComplete(-1, null, "Unknown net. Use 'net <NetName>' command first." );
                    return true;
                }
                // unbind_port and unbind_device both call unbindPort with the given path and
                // differ only in their success text.
                eVirtualNetResult UnbindResult = Net.unbindPort( path );

                if( UnbindResult != eVirtualNetResult.Ok ) {
                    onComplete((int)UnbindResult, null, "unbind failed:"+ UnbindResult );
                    return true;
                }
                result.Value = "Port with path '" + path + "' unbinded";
                onComplete(0, result, null);
                return true;
            }
            );

            // UNBIND DEVICE
            Command CommandUnbindDevice = new Command( "unbind_device", Types.String, "Отключить устройство" );
            CommandUnbindDevice.addArg("path", Types.String, null, "Виртуальный путь до точки отключения"  );

            CommandUnbindDevice.Executor = new CommandExecutor((Command cmd, Tuple args, Instance result, CommandCompleter onComplete) => {
                NetPath path = new NetPath((String)args.getItem(0).Value);

                if (Net == null) {
                    onComplete(-1, null, "Unknown net. Use 'net <NetName>' command first." );
                    return true;
                }
                // Same call as unbind_port, so a device is detached through the port at its path.
                eVirtualNetResult UnbindResult = Net.unbindPort( path );

                if( UnbindResult != eVirtualNetResult.Ok ) {
                    onComplete((int)UnbindResult, null, "unbind failed:"+ UnbindResult );
                    return true;
                }
                result.Value = "Device with path '" + path + "' unbinded";
                onComplete(0, result, null);
                return true;
            }
            );

            // TRACE PORT
            Command CommandTracePort = new Command( "trace", Types.String, "Управление трассировкой" );
            CommandTracePort.addArg("path", Types.String, null, "Точка прослушивания" );
            CommandTracePort.addArg("rx",   Types.Bool,   null, "Слушать прием" );
            CommandTracePort.addArg("tx",   Types.Bool,   null, "Слушать передачу" );
            // Option 0 shows full packets. Values 1 to 7 use the short view filtered by the bit
            // mask, for example 6 keeps Error (2) and Command (4) packets.
            CommandTracePort.addArg("option", Types.u8,   "0", "Способ отображения и фильтрации пакетов [0-7]\n\t0 - полный вид,\n\t1..7 - сокращеный вид + фильтр по типу пакета, битовая маска фильра {System:1, Error:2, Command:4} " );

            CommandTracePort.Executor = new CommandExecutor((Command cmd, Tuple args, Instance result, CommandCompleter onComplete) => {
                NetPath path =   new NetPath((String)args.getItem(0).Value);
                // The rx and tx flags are read as int, and any nonzero value counts as on.
                int RxFlag =     (int)args.getItem(1).Value;
                int TxFlag =     (int)args.getItem(2).Value;

                if (Net == null)
                {
                    onComplete(-1, null, "Unknown net. Use 'net <NetName>' command first.");
                    return true;
                }
                // Read only after the net check and cast straight to the trace option enum.
                int TraceOption= (int)args.getItem(3).Value;
                // The returned handle is only checked for null; this class does not keep it.
                IDisposable o = Trace.enableTrace( Net, path, RxFlag != 0, TxFlag != 0, (Trace.ePacketTraceOption)TraceOption );

                if (o == null) {
                    // o is null on this branch, so the message ends right after the colon.
                    onComplete(-1, null, "enableTrace failed:" + o);
                    return true;
                }
                // For example, rx 1 and tx 0 give "TracePoint 'path' rx:on, tx:off".
                result.Value = "TracePoint '"+path+  "' rx:" + (RxFlag != 0 ? "on, tx:":"off, tx:")+ (TxFlag != 0 ? "on":"off");
                onComplete(0, result, null);
                return true;
            }
            );

            // MAP
            Command CommandMap = new Command( "map", null, "Карта сети" );

            // Takes no arguments. It writes its output straight to Cons and completes with no
            // result and no message, so execute returns empty text for it.
            CommandMap.Executor = new CommandExecutor((Command cmd, Tuple args, Instance result, CommandCompleter onComplete) => {
                if( Net == null ) {
                    onComplete(-1, null, "Unknown net. Use 'net <NetName>' command first.");
                    return true;
                }
                Cons.writeLine("Net:" + Net.Name );
                // Starts at the master hub with indent 1 and no parent, printing full paths.
                netWalker(Cons, Net.MasterHub, null, 0, 1, true );
                // The devices the net learns through its ports live in its topology: it is
                // refreshed, and its devices are printed once the refresh completes.
                Net.Map.refresh(map => mapWalker(Cons, map));
                // This may run before the refresh callback prints the map, so the map lines can
                // follow the command's own result.
                onComplete(0, null, null);
                return true;
            }
            );
            // INSTALL CPX
            Command CommandInstallCPX = new Command("install_cpx_driver", null, "Установить драйвер интерфейса CPX");
            CommandInstallCPX.addArg("path", Types.String, null, "Виртуальный путь до устройства");
            CommandInstallCPX.addArg("cid", Types.u16, "0", "CID комплекса");
            // Items default to an empty list, which selects the CID-only init in the driver
            // callback.
            CommandInstallCPX.addArg("items", new TypeOfCpxItemPattern(), "[]", "Элементы комплекса");

            CommandInstallCPX.Executor = new CommandExecutor((Command cmd, Tuple args, Instance result, CommandCompleter onComplete) =>
            {
                if (Net == null)
                {
                    onComplete(-1, null, "Unknown net. Use 'net <NetName>' command first.");
                    return true;
                }
                NetPath device_path = new NetPath((string)args.getItem( "path").Value);
                // The device is looked up by its virtual path in the current net; null means
                // nothing is bound there.
                var devive = Net.getDevice(device_path);
                if (devive == null)
                {
                    onComplete(-1, null, "Device not found, path:"+ device_path );
                    return true;
                }
                // A driver is installed only if the device serves the CPX interface and has no CPX
                // driver yet; each failed check ends the command with code -1.
                if (devive.getServerInterface(WellKnownStuff.getInterfaceID(WellKnownInterface.Cpx)) == null)
                {
                    onComplete(-1, null, "CPX interface not supported, path:" + device_path);
                    return true;
                }
                if (devive.Drivers.isInstalled(WellKnownStuff.getInterfaceID(WellKnownInterface.Cpx)))
                {
                    onComplete(-1, null, "CPX driver already installed, path:" + device_path);
                    return true;
                }


                // Set by the install callback. It stays true if the callback has not run by the
                // time of the check below.
                bool ret = true;

                // The callback gets the new driver and initialises it. It returns true whatever
                // init returns; init's result reaches the caller only through ret.
                devive.Drivers.install(WellKnownStuff.getInterfaceID(WellKnownInterface.Cpx), 0, (drv) =>
                {
                    // With no items the driver is set up from the CID alone; otherwise a Complex
                    // is built from the CID and the item list.
                    if ((args.getItem( "items").Value).Length == 0)
                    {
                        ret = ((CPXDriver)drv).init((int)args.getItem( "cid").Value);
                    }
                    else
                    {
                        var casm = new Tormeno.Net.Driver.CPX.Complex((int)args.getItem( "cid").Value, args.getItem( "items"));
                        ret = ((CPXDriver)drv).init(casm);
                    }
                    return true;
                });
                // Success needs both a true init result and the driver now being registered.
                if (!ret || !devive.Drivers.isInstalled(WellKnownStuff.getInterfaceID(WellKnownInterface.Cpx)))
                {
                    onComplete(-1, null, "CPX driver installation failed, path:" + device_path );
                    return true;
                }
                // The success text goes out as the message with code 0, so execute prints it with
                // no "Code:" line.
                onComplete(0, null, "CPX driver installed, device:" + devive );
                return true;
            }
            );
            // INSTALL INFRA
            Command CommandInstallInfra = new Command("install_infra_driver", null, "Установить драйвер интерфейса INFRA");
            CommandInstallInfra.addArg("path", Types.String, null, "Виртуальный путь до устройства");
            CommandInstallInfra.addArg("fullname", Types.String, null, "Полное имя устройства (курган.полоса1.курс)");
            CommandInstallInfra.addArg("apath_down", Types.String, string.Empty, "Статический абсолютный путь до устройства (down) (может отсутствовать)");
            CommandInstallInfra.addArg("apath_up", Types.String, string.Empty, "Статический абсолютный путь от устройства (up) (может отсутствовать)");

            CommandInstallInfra.Executor = new CommandExecutor((Command cmd, Tuple args, Instance result, CommandCompleter onComplete) =>
            {
                if (Net == null)
                {
                    onComplete(-1, null, "Unknown net. Use 'net <NetName>' command first.");
                    return true;
                }
                // The path is read by name, but the three init strings below are read by position
                // 1 to 3, matching the order in which the arguments were added.
                NetPath device_path = new NetPath((string)args.getItem("path").Value);
                var devive = Net.getDevice(device_path);
                if (devive == null)
                {
                    onComplete(-1, null, "Device not found, path:" + device_path);
                    return true;
                }
                if (devive.getServerInterface(WellKnownStuff.getInterfaceID(WellKnownInterface.Infra)) == null)
                {
                    onComplete(-1, null, "INFRA interface not supported, path:" + device_path);
                    return true;
                }
                if (devive.Drivers.isInstalled(WellKnownStuff.getInterfaceID(WellKnownInterface.Infra)))
                {
                    onComplete(-1, null, "INFRA driver already installed, path:" + device_path);
                    return true;
                }


                bool ret = true;

                // Unlike the CPX callback, this one returns the init result itself, and ret keeps
                // a copy for the check below.
                devive.Drivers.install(WellKnownStuff.getInterfaceID(WellKnownInterface.Infra), 0, (drv) =>
                {
                    var infra_drv = (InfraDriver)drv;

                    // The two absolute paths default to empty strings and are passed on as they
                    // are when left out.
                    ret = infra_drv.init((string)args.getItem(1).Value, (string)args.getItem(2).Value, (string)args.getItem(3).Value);

                    return ret;
                });
                if (!ret || !devive.Drivers.isInstalled(WellKnownStuff.getInterfaceID(WellKnownInterface.Infra)))
                {
                    onComplete(-1, null, "INFRA driver installation failed, path:" + device_path);
                    return true;
                }
                onComplete(0, null, "INFRA driver installed, device:" + devive);
                return true;
            }
            );
            // INSTALL RCU_C
            Command CommandInstallRCU_C = new Command("install_rcuc_driver", null, "Установить драйвер интерфейса RCU_C");
            CommandInstallRCU_C.addArg("path", Types.String, null, "Виртуальный путь до устройства");

            CommandInstallRCU_C.Executor = new CommandExecutor((Command cmd, Tuple args, Instance result, CommandCompleter onComplete) =>
            {
                if (Net == null)
                {
                    onComplete(-1, null, "Unknown net. Use 'net <NetName>' command first.");
                    return true;
                }
                NetPath device_path = new NetPath((string)args.getItem("path").Value);
                var devive = Net.getDevice(device_path);
                if (devive == null)
                {
                    onComplete(-1, null, "Device not found, path:" + device_path);
                    return true;
                }
                if (devive.getServerInterface(WellKnownStuff.getInterfaceID(WellKnownInterface.RCU_C)) == null)
                {
                    onComplete(-1, null, "RCU_C interface not supported, path:" + device_path);
                    return true;
                }
                if (devive.Drivers.isInstalled(WellKnownStuff.getInterfaceID(WellKnownInterface.RCU_C)))
                {
                    onComplete(-1, null, "RCU_C driver already installed, path:" + device_path);
                    return true;
                }


                // Nothing assigns ret after this, so whether the driver is now installed alone
                // decides the outcome.
                bool ret = true;
                // Installed through VirtualDeviceStuff, with no init step and no arguments beyond
                // the device.
                VirtualDeviceStuff.installRCUDriver( devive );
                if (false==ret || !devive.Drivers.isInstalled(WellKnownStuff.getInterfaceID(WellKnownInterface.RCU_C)))
                {
                    onComplete(-1, null, "RCU_C driver installation failed, path:" + device_path);
                    return true;
                }
                onComplete(0, null, "RCU_C driver installed, device:" + devive);
                return true;
            }
            );

            // EVENT
            Command CommandListenEvent = new Command("event", null, "Подписаться на сообщения с интерфейса EVENT");
            CommandListenEvent.addArg("path", Types.String, null, "Виртуальный путь до устройства");
            CommandListenEvent.addArg("alias", Types.String, string.Empty, "Альтернативное имя отправителя (используется для отображения принятых сообщений) (может отсутствовать)");
            // Default 31 sets bits 0 to 4, so all five listed classes pass.
            CommandListenEvent.addArg("filter", Types.s32, "31", "Фильтр по классам (битмап - {Debug:1 Trace:2 Info:4 Warning:8 Error:16} (по умолчанию все включено)");
            CommandListenEvent.addArg("file", Types.String, string.Empty, "Имя файла для сохранения");
            CommandListenEvent.Executor = new CommandExecutor((Command cmd, Tuple args, Instance result, CommandCompleter onComplete) =>
            {
                if (Net == null)
                {
                    onComplete(-1, null, "Unknown net. Use 'net <NetName>' command first.");
                    return true;
                }
                // Created lazily and then shared by every later event command.
                if (EventProcessor == null)
                {
                    EventProcessor = new EventPreprocessor(Net);
                }
                NetPath path = new NetPath((string)args.getItem("path").Value);
                string alias = (string)args.getItem("alias").Value;
                // When no alias is given, the path text labels the messages.
                if (string.IsNullOrEmpty(alias))
                {
                    alias = path.ToString();
                }
                int filter = (int)args.getItem("filter").Value;
                string file_name = (string)args.getItem("file").Value;

                // Each event command adds another handler to the map's Event, so repeating it for
                // the same path adds one more handler each time. The handler reacts only to
                // DeviceAdded for a device at exactly this path, so nothing is subscribed until
                // that device appears in the topology.
                Net.Map.Event += (sender, dev, id, i) =>
                {
                    if (dev.VirtualPath.Equals(path))
                    {
                        if (id == eTopologyEvent.DeviceAdded)
                        {
                            // An existing subscriptor for the path is refreshed, and a new
                            // subscription is still made below.
                            EventPreprocessor.Subscriptor sebscriptor = EventProcessor.getSubscriptor(path);
                            if (sebscriptor != null)
                            {
                                sebscriptor.refresh();
                            }
                            try
                            {
                                // Builds a remote Event interface to the device through the master
                                // hub, addressed by its virtual path and VID, acting as the system
                                // user.
                                var iface = RemoteInterfaceFactory.create(Net.MasterHub, AddressFactory.create(dev.VirtualPath), dev.Card.VID, WellKnownStuff.getInterfaceID(WellKnownInterface.Event), SystemUser.Instance);
                                if (iface == null)
                                {
                                    // This runs after the command has completed, so failures are
                                    // written to Cons rather than reported through onComplete.
                                    Cons.writeLine("! Event subscription to " + alias + " failed, unsuported interface");
                                    return;
                                }
                                var subscription = EventProcessor.subscribe(iface, (@interface, message) =>
                                {
                                    // A message passes when its class bit is set in the filter.
                                    // With filter 24 (8 + 16), class 3 gives 8 & 24 = 8 and is
                                    // shown, while class 2 gives 4 & 24 = 0 and is dropped.
                                    if (((1 << (int)message.msg_class) & filter) == 0)
                                    {
                                        return;
                                    }
                                    string txt = message.ToString();
                                    Cons.writeLine(alias + " > " + txt);
                                });
                                subscription.EnableTranslation = true;

                                Cons.writeLine("Listen event from " + alias);
                            }
                            catch (Exception e)
                            {
                                // Exceptions from interface creation or subscription are written
                                // to Cons, so they stay inside this handler.
                                Cons.writeLine("! Event subscription to " + alias + " failed, " + e);
                            }
                        }
                    }
                };

                // Completes at once, once the handler is attached; the subscription itself waits
                // for the device to be added.
                onComplete(0, null, "Event listener added on " + path);
                return true;
            }
          );

            // The help command writes each of its output lines to Cons.
            Shell.registerCommand( InterpreterLibrary.HelpCommand(Shell, (line)=> {
                Cons.writeLine(line);
            }) );

            Shell.registerCommand(CommandNET);
            Shell.registerCommand(CommandBindDevice);
            Shell.registerCommand(CommandBindSerialPort);
            Shell.registerCommand(CommandBindUSBPort);
            Shell.registerCommand(CommandBindUDPPort);
            Shell.registerCommand(CommandUnbindPort);
            Shell.registerCommand(CommandUnbindDevice);
            Shell.registerCommand(CommandTracePort);
            Shell.registerCommand(CommandMap);
            Shell.registerCommand(CommandInstallCPX);
            Shell.registerCommand(CommandInstallInfra);
            Shell.registerCommand(CommandInstallRCU_C);
            Shell.registerCommand(CommandListenEvent);



        }

        /// <summary>
        /// Used for map output, event messages, script echo and tick input. tick skips when it is
        /// null, while the other users call it directly.
        /// </summary>
        public iTextStream Cons { get; set; }

        /// <summary>
        /// Runs one command line and returns its text. The completion callback adds a "Code:" line
        /// only for nonzero codes, then the result and the message when present. EC starts at -1,
        /// so if the callback is never called, result_code comes back as -1.
        /// </summary>
        public string execute( string line, out int result_code )
        {
            StringBuilder ret = new StringBuilder();
            int EC = -1;
            var rs = Shell.execute(line, (code, result, message) =>
            {
                EC = code;
                if (code != 0)
                {
                    ret.AppendLine("Code:" + code);
                }
                if (result != null)
                {
                    ret.AppendLine(result.ToString());
                }
                if (string.IsNullOrEmpty(message) == false){
                    ret.AppendLine(message);
                }
            }
            );
            result_code = EC;
            // Ok returns the collected text. AsyncResult returns a fixed notice and drops any
            // collected text.
            if (rs == eInterpreterResultCode.Ok)
            {
                return ret.ToString();
            }
            if (rs == eInterpreterResultCode.AsyncResult)
            {
                return "Async. operation";
            }
            // Any other interpreter result returns the collected text, then the failure name, then
            // the interpreter's last exception when there is one.
            ret.Append("Execution failed:");
            ret.Append(rs.ToString());
            if (Shell.LastExecutionException != null)
            {
                ret.AppendLine("Exception:"+ Shell.LastExecutionException.ToString());
            }
            return ret.ToString();
        }

        /// <summary>
        /// Runs a script one line at a time and echoes each line and its output to Cons. Execution
        /// goes on after a failing line; the return value is false if any line gave a nonzero code.
        /// An asynchronous line whose callback has not run leaves its code at -1 and so also gives
        /// false.
        /// </summary>
        public bool execute(StreamReader sr, Action<string, int> stepListener = null)
        {
            bool done = true;
            string line;
            while ((line = sr.ReadLine()) != null)
            {
                // Empty lines are skipped before trimming, so a line of only spaces becomes empty
                // after the trim and is still passed to execute.
                if (!string.IsNullOrEmpty(line))
                {
                    line = line.TrimStart( new char[] { ' ', '\t' } );
                    // After leading spaces and tabs are trimmed, lines starting with ";" or "//"
                    // are skipped and neither echoed nor run.
                    if (line.StartsWith(";") || line.StartsWith("//"))
                    {
                        continue; // комментарий
                    }
                    Cons.writeLine("< " + line);
                    int rc;
                    var execRet = execute(line, out rc);
                    if (stepListener != null )
                    {
                        // The listener sees each line that was run, with its code, before the
                        // output is written.
                        stepListener(line, rc);
                    }

                    if (rc != 0)
                    {
                        done = false;
                    }

                    Cons.writeLine(execRet);
                }
            }
            return done;
        }

        /// <summary>
        /// Reads at most one line from Cons per call, runs it and writes the reply; empty input
        /// does nothing.
        /// </summary>
        public void tick(int dt)
        {
            if (Cons != null)
            {
                string cmd = Cons.readLine();
                if (string.IsNullOrEmpty(cmd) == false)
                {
                    int ec;
                    string ret = execute(cmd, out ec);
                    Cons.writeLine(ret);
                }
            }
        }


        /// <summary>
        /// Prints the device tree depth first, starting at node. Each nested device is one level
        /// deeper, and a device is reached only through edges whose opposite side is known.
        /// Starting at indent 1, the call at indent 21 prints "Net loop detected!" and stops, so at
        /// most 20 levels are printed.
        /// </summary>
        public static void netWalker(iTextStream st, iNode node, iNode parent, int parent_dir, int indent, bool full_path=false )
        {

            if (node == null)
            {
                return;
            }
            if (indent > 20)
            {
                st.writeLine("Net loop detected!");
                return;
            }
            var sb = new StringBuilder(256);
            // Stays empty when the node is not a virtual device, so socket paths under it start
            // from nothing.
            var path = new NetPath();

            tabs(indent, sb);
            int backDir = -1;
            if( parent != null )
            {
                // backDir is the socket on this node that leads back to the parent. The line shows
                // both ends in hex, for example "3 - A" when the parent's socket 3 meets this
                // node's socket 10.
                backDir = GraphStuff.getBackDirectionID(parent, parent_dir);
                sb.Append( parent_dir.ToString("X") + " - " + backDir.ToString("X") + " ");
            }
            var vDev = node as iVirtualDevice;
            if (vDev == null)
            {
                sb.Append("Unknown node");
            } else {
                if (vDev.Description != null) sb.Append( vDev.Description.Name + " ");
                sb.Append("VID:");
                sb.Append(vDev.Card.VID);
                path = vDev.VirtualPath.clone();
            }
            generateLine(st, sb, path, full_path);
            indent++;
            // Only sockets 1 to 15 are scanned; socket 0 is never visited.
            for (int i=1; i < 16; i++)
            {
                var sock = node.getSocket(i);
                if (sock != null)
                {
                    if (sock.Edge != null)
                    {
                        // Each socket path is the node's path with the socket number added at the
                        // end.
                        var lp = new NetPath(path);
                        lp.push_back(i);

                        // The link back to the parent is printed as "Parent" and not followed,
                        // which keeps the walk from climbing back up the tree.
                        if (i == backDir)
                        {
                            tabs(indent, sb);
                            sb.Append(i.ToString("X") + " - " + parent_dir.ToString("X"));
                            sb.Append(" Parent");
                            generateLine(st, sb, lp, full_path);
                        }
                        else
                        {
                            // An edge that is a port holder is printed as a leaf with its port
                            // state, or "Free" when no port is attached.
                            var port = sock.Edge as Tormeno.Net.Ports.iPortHolder;
                            if (port != null)
                            {
                                tabs(indent, sb);
                                sb.Append(i.ToString("X") + " - ");
                                sb.Append(port.ToString());
                                if (port.Port != null)
                                {
                                    sb.Append(" State:");
                                    sb.Append(port.Port.State);
                                }
                                else
                                {
                                    sb.Append(" Free");
                                }
                                generateLine(st, sb, lp, full_path);
                            }
                            else
                            {
                                var opp = sock.Edge.getOppositeSide(sock);

                                if (opp != null)
                                {
                                    // Otherwise the walk moves into the device on the far side,
                                    // passing this node as the parent and i as the socket it came
                                    // through.
                                    netWalker(st, opp.Node, node, i, indent, full_path);
                                }
                                else
                                {
                                    sb.Append("Exteranl edge");
                                    generateLine(st, sb, lp, full_path);
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Prints the devices of the topology (local ones and those behind the ports), one line
        /// per device: name, VID and path.
        /// </summary>
        public static void mapWalker(iTextStream st, iNetTopology map)
        {
            // Prints one header line, then each device in AllDevice at indent 1 with its full
            // path.
            st.writeLine("Map:" + map.Net.Name);
            var sb = new StringBuilder(256);
            foreach (var dev in map.AllDevice)
            {
                tabs(1, sb);
                if (dev.Description != null) sb.Append(dev.Description.Name + " ");
                sb.Append("VID:").Append(dev.Card.VID);
                generateLine(st, sb, dev.VirtualPath, true);
            }
        }

        /// <summary>
        /// Clears the buffer and then adds two spaces per level, so every line built after a call
        /// starts from an empty buffer.
        /// </summary>
        static void tabs(int cnt, StringBuilder sb)
        {
            sb.Clear();
            for (int i = 0; i < cnt; i++)
            {
                sb.Append("  ");
            }
        }

        /// <summary>
        /// Appends " - @[path]" when full paths are on and a path is given, writing "@[]" for an
        /// empty path, then writes the whole buffer as one line. The buffer is not cleared here.
        /// </summary>
        static void generateLine(iTextStream dest, StringBuilder src, NetPath path, bool full_path)
        {
            if (full_path && path != null)
            {
                if (path.Length == 0)
                {
                    src.Append(" - @[]");
                }
                else
                {
                    src.Append(" - @[").Append(path).Append(']');
                }
            }
            dest.writeLine(src.ToString());
        }
    }
}

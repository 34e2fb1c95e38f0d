/*
 * Exposes a virtual device's identity, serial number, network clock, echo map and address path
 * through a server interface by attaching handler delegates to named properties, methods and
 * events. install stores the host and server, then runs the caller's initiator, which must call
 * init to bind the device before any handler is wired, and then registers the handlers. uninstall
 * detaches the same handlers and clears the state, so the driver has to be initialised again. The
 * handlers read and change the shared device, DevCard and GUID, and report changes through the
 * onUpdate events.
 */
using System;

using Tormeno.Net.Libs;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Desc;

namespace Tormeno.Net.Driver.URB
{
    public class URBDriver : iDriver, iSyncObject, iURB
    {
        /// <summary>
        /// Set by init. The handlers read the device's clock, hub, paths, description and logger,
        /// so they must not run before init.
        /// </summary>
        private iVirtualDevice device;

        /// <summary>
        /// Starts neither initialised nor installed, with a freshly created GUID.
        /// </summary>
        public URBDriver()
        {
            Initialised = false;
            Installed = false;
            GUID = new GUID();
        }

        /// <summary>
        /// iSyncObject
        /// </summary>
        /// <param name="dev"> Устройство в котором реализован драйвер.</param>
        public void init(iVirtualDevice dev)
        {
            // Initialised becomes true only here, and install checks it after running its
            // initiator.
            DevCard = dev.Card;
            device = dev;
            Initialised = true;
        }

        /// <summary>
        /// Номер версии драйвера.
        /// </summary>
        public int Version
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// iDriver
        /// </summary>
        public int InterfaceID
        {
            get
            {
                return WellKnownStuff.getInterfaceID(WellKnownInterface.Urb);
            }
        }

        public iDriverManager Host
        {
            get;
            set;
        }

        public bool Installed
        {
            get;
            private set;
        }

        public bool Initialised
        {
            get;
            private set;
        }

        public iServerInterface Server
        {
            get;
            private set;
        }

        public void install(iDriverManager host, iServerInterface server, Func<iDriver, bool> initiator)
        {
            // A second install first detaches the previous server's handlers. Because uninstall
            // also clears Initialised, the initiator has to call init again.
            if (this.Server != null)
                uninstall();

            this.Host = host;
            this.Server = server;

            // The initiator's bool result is ignored; only whether it called init matters.
            initiator(this);

            // The throw happens after Host and Server are already set but before any handler is
            // attached, so Installed stays false.
            if (!Initialised)
                throw new InterfaceDriverException("Драйвер интерфейса URB не проинициализирован.");


            // регистрация свойств объекта
            //
            Server.Properties.getItem("UrbVersion").Get = (h)=>
            {
                h.Value.Value = DevCard.UV.Value;
                h.Property.reply(h);
            };

            Server.Properties.getItem("NetClock").Get =
                (h) => 
                {
                    // Each clock field is reported as an int item of the returned value.
                    h.Value.getItem("tick").Value = (int)device.NetClock.Ticks;
                    h.Value.getItem("update_timeout").Value = (int)device.NetClock.UpdateTimeout;
                    h.Value.getItem("distance").Value = (int)device.NetClock.Distance;
                    h.Property.reply(h);
                };

            Server.Properties.getItem("NetClock").Set =
                (h) =>
                {
                    // The new clock values are applied with the packet's source direction.
                    // onUpdateNetTime fires only when update returns true and someone subscribes,
                    // and the reply is sent in every case.
                    var update = device.NetClock;
                    var sd = h.Session.Packet.Tags[ePacketTags.SourceDirection];

                    if (update.update(sd,
                        (uint)((int)h.Value.getItem("tick").Value),
                        (uint)((int)h.Value.getItem("update_timeout").Value),
                        (byte)((int)h.Value.getItem("distance").Value)) && (onUpdateNetTime != null))
                        onUpdateNetTime(device.NetClock.NetTime);
                    h.Property.reply(h);
                };

            Server.Properties.getItem("Serial").Get =
                (h) =>
                {
                    h.Value.Value = DevCard.SN;
                    h.Property.reply(h);
                };

            Server.Properties.getItem("Serial").Set =
                (h) =>
                {
                    // The value is written into DevCard.SN before subscribers are told, so an
                    // onUpdateSN handler already sees the new serial.
                    uint sn = h.Value.Value;
                    DevCard.SN = sn;
                    
                    if(onUpdateSN != null)
                        onUpdateSN(sn);
                    h.Property.reply(h);
                };
            Server.Properties.getItem("ID").Get =
                (h) =>
                {
                    InstanceStuff.set(h.Value, GUID);
                    h.Property.reply(h);
                };

            Server.Properties.getItem("Echos").Get =
                (h) =>
                {
                    var sd = h.Session.Packet.Tags[ePacketTags.SourceDirection];
                    // The echo map presentation depends on the direction the request came from.
                    h.Value.Value = device.Hub.getEchoMapPresentationViaDirection(sd);
                    h.Property.reply(h);
                };

            Server.Properties.getItem("APath").Get = (h) =>
            {
                var a_path = device.APath;
                InstanceStuff.set(h.Value, a_path);
                h.Property.reply(h);
            };

            Server.Properties.getItem("APath").Set = (h) =>
            {
                // The requested path is decoded into a new Point and offered to the infrastructure
                // path along with the source direction. Only an accepted change raises
                // onUpdateAPath and is logged; the reply is sent either way.
                var a_path = new Point();
                InstanceStuff.get(h.Value, a_path);

                var sd = h.Session.Packet.Tags[ePacketTags.SourceDirection];

                if (device.InfraAPath.autoUpdate(sd, a_path))
                {
                    if (onUpdateAPath != null)
                        onUpdateAPath(device.APath);
                    device.Logger.write(null, eLogType.Trace, "Update APath " + device.APath + " by dir: " + sd);
                }
                h.Property.reply(h);
            };

            // регистрация методов объекта.
            //
            Server.Methods.getItem("getDevCard").Call = (h) =>
            {
                InstanceStuff.set(h.RetValue, DevCard);
                h.Method.reply(h);
            };
            Server.Methods.getItem("getImplIfcList").Call = (h) =>
            {
                var part = (ArrayInstance)h.RetValue;
                var d = device.Description;
                // Probes every interface id from 0 to 255 and lists each id for which the device
                // description returns a non-null interface.
                for (int i = 0; i < 256; i++)
                    if (d.getInterface(i) != null)
                        part.add().Value = i;
                h.Method.reply(h);
            };
            Server.Methods.getItem("isImplIfc").Call = (h) =>
            {
                var ret = h.RetValue;
                var d = device.Description;
                // Returns 1 if the description has the requested interface, otherwise 0.
                ret.Value = (d.getInterface((int)h.Args.getItem(0).Value) == null) ? 0 : 1;
                h.Method.reply(h);
            };
            Server.Methods.getItem("writeGUID").Call =
                (h) =>
                {
                    // The argument is first decoded into a temporary GUID, so an invalid value
                    // never reaches the stored one. Subscribers receive the temporary before the
                    // stored GUID is overwritten by decoding the same argument again. The method
                    // returns 1 when the GUID is written and 0 when it is rejected.
                    var value = new GUID();
                    InstanceStuff.get(h.Args.getItem(0), value);

                    if (value.isValid())
                    {
                        if (onUpdateGUID != null)
                            onUpdateGUID(value);

                        InstanceStuff.get(h.Args.getItem(0), GUID);
                        h.RetValue.Value = 1;
                    }
                    else
                        h.RetValue.Value = 0;

                    h.Method.reply(h);
                };

            Server.Methods.getItem("setTraceMode").Call =
                (h) =>
                {
                    // The argument is unboxed as long and narrowed to int before it is converted
                    // to the trace option.
                    TraceOption = (eTraceOption)((int)(long)h.Args.getItem(0).Value);
                    h.Method.reply(h);
                };

            /// кастомные методы.
            /// 
            Server.Methods.getItem("console").Call = (h) =>
            {
                // Without a Console delegate, or when the delegate returns null, the reply leaves
                // RetValue as it was.
                if (Console != null)
                {
                    var ret = Console(h.Args.getItem(0).Value);
                    if (ret != null)
                        h.RetValue.Value = ret;
                }

                h.Method.reply(h);
            };

            // регистрация событий объекта
            //
            var updateEchosEvent = Server.Events.getItem("UpdateEchoList");
            var traceEvent = Server.Events.getItem("trace");

            // Both requests are created with a system user at each event's own access level and
            // kept until uninstall. Trace checks traceEventReq to tell whether the driver is
            // installed.
            updateEchosEventReq = updateEchosEvent.createRequest(new SystemUser(updateEchosEvent.Description.AccessLevel), null, 0);
            traceEventReq = traceEvent.createRequest(new SystemUser(traceEvent.Description.AccessLevel), null, 0);

            Server.installEventServer(updateEchosEvent).Event =
                (h) =>
                {
                    // The echo value received from the network is applied to the hub for the
                    // sending direction and logged in hex; for example, 0x00A5 is logged as "A5".
                    ushort ret = h.Args[0].Value;

                    var sd = h.Session.Packet.Tags[ePacketTags.SourceDirection];
                    device.Hub.updateEchoByNet(sd, ret);
                    device.Logger.write(null, eLogType.Trace, "Update echos " + ret.ToString("X") + " by dir: " + sd);

                    h.Event.reply(h);
                };


            Server.installEventServer(traceEvent).Event =
                (h) =>
                {
                    // Forwards the message text and sender address to onTrace when there is a
                    // subscriber; the event is acknowledged either way.
                    if (onTrace != null)
                    {
                        string msg = h.Args.getItem(0).Value;
                        var addr = h.Session.Sender;
                        onTrace(addr, msg);
                    }

                    h.Event.reply(h);
                };
            
            // Installed becomes true only after every handler is attached.
            Installed = true;
        }

        public void uninstall()
        {
            // Detaches, by the same names, every property, method and event handler that install
            // attached.
            Server.Properties.getItem("UrbVersion").Get = null;
            Server.Properties.getItem("NetClock").Get = null;
            Server.Properties.getItem("NetClock").Set = null;
            Server.Properties.getItem("Serial").Get = null;
            Server.Properties.getItem("Serial").Set = null;
            Server.Properties.getItem("ID").Get = null;
            Server.Properties.getItem("Echos").Get = null;
            Server.Properties.getItem("APath").Get = null;
            Server.Properties.getItem("APath").Set = null;

            Server.Methods.getItem("getDevCard").Call = null;
            Server.Methods.getItem("getImplIfcList").Call = null;
            Server.Methods.getItem("isImplIfc").Call = null;
            Server.Methods.getItem("writeGUID").Call = null;
            Server.Methods.getItem("setTraceMode").Call = null;

            Server.Methods.getItem("console").Call = null;

            Server.uninstallEventServer(Server.Events.getItem("UpdateEchoList"));
            Server.uninstallEventServer(Server.Events.getItem("trace"));

            updateEchosEventReq = null;
            traceEventReq = null;

            Installed = false;
            // Clearing Server keeps the next install from calling uninstall again, and clearing
            // Initialised forces a new init.
            Server = null;
            Initialised = false;
        }

        public void tick(int dt)
        {
            // Does nothing with the elapsed time.
            return;
        }

        public DeviceCard DevCard
        {
            get;
            private set;
        }

        public event Action<uint> onUpdateSN;

        public GUID GUID
        {
            get;
            private set;
        }

        public event Action<GUID> onUpdateGUID;

        public event Action<NetTime> onUpdateNetTime;

        public event Action<Point> onUpdateAPath;

        /// <summary>
        /// Handler for the console method. It receives the method's first argument and returns the
        /// reply text, or null to leave the reply value unset.
        /// </summary>
        public Func<string, string> Console
        {
            get;
            set;
        }

        private iEventRequest updateEchosEventReq;

        private iEventRequest traceEventReq;

        public void Trace(eTraceOption option, string line)
        {
            // Returns at once unless install has created the trace request.
            if (traceEventReq == null)
                return;
        }

        public iNetAddress TraceReceiver
        {
            get;
            private set;
        }

        /// <summary>
        /// Changed only through the setTraceMode method.
        /// </summary>
        public eTraceOption TraceOption
        {
            get;
            private set;
        }

        public event Action<iNetAddress, string> onTrace;
    }
}

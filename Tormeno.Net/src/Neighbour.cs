/*
 * Drives the network conversation with the neighbour node on one direction of a NodeServer. The
 * constructor prepares six reusable requests addressed to that direction. Their reply callbacks
 * chain a discovery sequence: node test, then NetClock read, then Echos read, ending with the
 * shared state set back to Idle. Other code queues work as bits in task_map through addTask or
 * addUpdateEchoTask. Each tick sends at most one request and picks the next queued task only while
 * no reply is awaited. Dispose releases all six requests.
 */
using System;
using Tormeno.Net.Desc;
using Tormeno.Net.Driver.URB;
using Tormeno.Net.FrontEnd;
using Tormeno.Net;

namespace Tormeno.Net
{
    class Neighbour : IDisposable
    {
        /// <summary>
        /// The callbacks read the request fields only when replies arrive, so net_getNetClock and
        /// net_getEchos may be assigned after the lambdas that use them, as long as nothing is sent
        /// before the constructor finishes.
        /// </summary>
        public Neighbour(NodeServer server, int dir_id, iRemoteClientInterface urb, iClientEvent updateEchoEvent)
        {
            host = server;
            DirectionID = dir_id;
            state = eState.Idle;
            echo_map = 0;

            addr = new MailAddress((byte)dir_id);
            net_testNode = urb.call("isImplIfc",
                (h, v, tag) =>
                {
                    // A non-zero reply means the neighbour reports the Node interface; that sets
                    // both the hub's direction mode and Bus.
                    int nodeIID = v.Value;
                    server.Device.Hub.setDirectionMode(DirectionID, nodeIID != 0);
                    this.Bus = nodeIID != 0;
                    net_getNetClock.send(NetSendTimeout);
                },
                (h, side, rc, tag) =>
                {
                    host.Logger.write(this.DirectionID, eLogType.Warn, "nodeTest failed: " + rc);
                    // A failed test still moves on to the clock read, so the chain still reaches
                    // the Echos read and its return to Idle.
                    net_getNetClock.send(NetSendTimeout);
                });
            net_testNode.Address = addr;

            net_getNetClock = urb.get("NetClock",
                 (h, v, tag) =>
                 {
                     // Reply fields arrive as boxed ints; unboxing to int first and then
                     // converting avoids the invalid cast of unboxing straight to uint or byte.
                     host.Device.NetClock.update(
                         DirectionID,
                         (uint)(int)v.Value.getItem("tick").Value,
                         (uint)(int)v.Value.getItem("update_timeout").Value,
                         (byte)(int)v.Value.getItem("distance").Value);
                     net_getEchos.send(NetSendTimeout);
                 },
                 (h, side, rc, tag) =>
                 {
                     host.Logger.write(this.DirectionID, eLogType.Warn, "get NetClock failed: " + rc);
                     net_getEchos.send(NetSendTimeout);
                 });
            net_getNetClock.Address = addr;

            net_getEchos = urb.get("Echos",
                 (h, v, tag) =>
                 {
                     host.Device.Hub.updateEchoByNet(DirectionID, (ushort)(int)v.Value);

                     // An absolute path is queued for the neighbour only when this device has one.
                     if (host.Device.APath != null)
                     {
                         addTask(eNeighbourTask.UpdateAbsPath);
                     }
                     // End of the discovery chain; only now can tick pick the next task.
                     this.state = eState.Idle;
                 },
                 (h, side, rc, tag) =>
                 {
                     host.Logger.write(this.DirectionID, eLogType.Warn, "get Echos failed: " + rc);
                     if (host.Device.APath != null)
                     {
                         addTask(eNeighbourTask.UpdateAbsPath);
                     }
                     this.state = eState.Idle;
                 });
            net_getEchos.Address = addr;

            net_setNetClock = urb.set("NetClock",
                (h, v, tag) =>
                {
                    this.state = eState.Idle;
                },
                (h, side, rc, tag) =>
                {
                    this.state = eState.Idle;
                    host.Logger.write(this.DirectionID, eLogType.Warn, "set NetClock failed: " + rc);
                });
            net_setNetClock.Address = addr;

            net_setAPath = urb.set("APath", (h, v, tag) =>
                {
                    this.state = eState.Idle;
                },
                (h, side, rc, tag) =>
                {
                    this.state = eState.Idle;
                    host.Logger.write(this.DirectionID, eLogType.Warn, "set APath failed: " + rc);
                });
            net_setAPath.Address = addr;

            // Event request carrying the echo map; its completion resets the state just like the
            // property requests.
            net_updateEcho = updateEchoEvent.createRequest(host, addr, 0);
            net_updateEcho.OnComplete = new ClientProxy<iEventRequest>(
                (h, v, tag) =>
                {
                    this.state = eState.Idle;
                },
                (h, side, rc, tag) =>
                {
                    this.state = eState.Idle;
                    host.Logger.write(this.DirectionID, eLogType.Warn, "update Echo failed: " + rc);
                });

        }

        public int DirectionID { get; private set; }
        public bool Bus{ get; private set; }
        public void addTask(eNeighbourTask task)
        {
            // One bit per task value, so queuing a task that is already pending has no further
            // effect.
            task_map |= 1 << ((int)task);
        }
        public void addUpdateEchoTask()
        {
            // Queues an update only when the echo map seen via this direction has changed; since
            // echo_map starts at 0, an initial map of 0 queues nothing.
            ushort new_echo_map = host.Device.Hub.getEchoMapPresentationViaDirection(this.DirectionID);
            if (new_echo_map == echo_map)
            {
                return;   
            }
            else
            {
                echo_map = new_echo_map;
                this.addTask(eNeighbourTask.UpdateEcho);
            }
        }
        public void tick(int dt)
        {
            // Idle with pending tasks loops once more so the chosen state sends in the same tick;
            // every other state returns.
            while (true)
            {
                switch (state)
                {
                    case eState.Idle:
                        if (task_map != 0)
                        {
                            state = selectTask();
                            continue;
                        }
                        else
                        {
                            return;
                        }
                    case eState.WaitReply:
                        // A request is outstanding; its callback resets the state to Idle.
                        return;
                    case eState.Online:
                        this.state = eState.WaitReply;
                        // Asks whether the neighbour implements the Node interface; the reply
                        // starts the discovery chain.
                        net_testNode.Args.getItem("iid").Value = WellKnownStuff.getInterfaceID(WellKnownInterface.Node);
                        net_testNode.send(NetSendTimeout);
                        return;
                    case eState.UpdateEcho:
                        this.state = eState.WaitReply;
                        net_updateEcho.Args.getItem("echos").Value = (int)host.Device.Hub.getEchoMapPresentationViaDirection(DirectionID);
                        net_updateEcho.send(NetSendTimeout);
                        return;
                    case eState.UpdateNetTime:
                        this.state = eState.WaitReply;
                        net_setNetClock.Value.getItem("tick").Value = (int)host.Device.NetClock.Ticks;
                        net_setNetClock.Value.getItem("update_timeout").Value = (int)host.Device.NetClock.UpdateTimeout;
                        net_setNetClock.Value.getItem("distance").Value = (int)host.Device.NetClock.Distance;
                        net_setNetClock.send(NetSendTimeout);
                        return;
                    // Nothing is sent when there is no absolute path or this direction is its
                    // uplink; the state returns to Idle and remaining tasks wait for the next
                    // tick.
                    case eState.UpdateAbsPath:
                        if (host.Device.APath == null)
                        {
                            state = eState.Idle;
                        }
                        else if (host.Device.APath.isUplinkDirection(DirectionID))
                        {
                            state = eState.Idle;
                        }
                        else
                        {
                            // Copies the local path and appends this direction to its down list,
                            // e.g. a path whose down list is [1], sent on direction 3, becomes [1,
                            // 3].
                            var ap = new Tormeno.Net.Driver.URB.Point();
                            ap.copyFrom(host.Device.APath);
                            ap.down.push_back(this.DirectionID);

                            net_setAPath.Value.set(ap);
                            net_setAPath.send(NetSendTimeout);
                            state = eState.WaitReply;
                        }
                        return;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

        }

        public void Dispose()
        {
            net_testNode.Dispose();
            net_setNetClock.Dispose();
            net_getNetClock.Dispose();
            net_getEchos.Dispose();
            net_setAPath.Dispose();
            net_updateEcho.Dispose(); 
        }

        NodeServer host;
        /// <summary>
        /// Pending tasks, one bit (1 &lt;&lt; task value) each, cleared one at a time by
        /// selectTask.
        /// </summary>
        int task_map;
        iNetAddress addr;
        /// <summary>
        /// Shared by tick and every reply callback.
        /// </summary>
        eState state;

        iMethodRequest net_testNode;
        iEventRequest net_updateEcho;
        iPropertyRequest net_setNetClock;
        iPropertyRequest net_getNetClock;
        iPropertyRequest net_getEchos;
        iPropertyRequest net_setAPath;

        /// <summary>
        /// Timeout passed with each send.
        /// </summary>
        const int NetSendTimeout = 1000;

        /// <summary>
        /// Last echo map queued for sending, compared in addUpdateEchoTask.
        /// </summary>
        ushort echo_map;

        /// <summary>
        /// Fixed priority: Online, then UpdateAbsPath, UpdateEcho, UpdateNetTime; it takes one task
        /// and clears only its bit, so the rest stay queued.
        /// </summary>
        eState selectTask()
        {
            eState next_state = eState.WaitReply;
            
            if ((task_map & (1 << (int)eNeighbourTask.Online)) != 0)
            {
                task_map &= ~(1 << (int)eNeighbourTask.Online);
                next_state = eState.Online;
            }
            else if ((task_map & (1 << (int)eNeighbourTask.UpdateAbsPath)) != 0)
            {
                task_map &= ~(1 << (int)eNeighbourTask.UpdateAbsPath);
                next_state = eState.UpdateAbsPath;
            }
            else if ((task_map & (1 << (int)eNeighbourTask.UpdateEcho)) != 0)
            {
                task_map &= ~(1 << (int)eNeighbourTask.UpdateEcho);
                next_state = eState.UpdateEcho;
            }
            else if ((task_map & (1 << (int)eNeighbourTask.UpdateNetTime)) != 0)
            {
                task_map &= ~(1 << (int)eNeighbourTask.UpdateNetTime);
                next_state = eState.UpdateNetTime;
            }
            else
            {
                task_map = 0;
            }
            return next_state;
        }

        private enum eState
        {
            Idle,
            WaitReply,
            Online,
            UpdateEcho,
            UpdateNetTime,
            UpdateAbsPath
        }
    }

}

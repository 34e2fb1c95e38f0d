/*
 * Keeps one Neighbour per connected direction, fans tasks out to them and drives periodic work
 * from tick. A task raised from one direction is queued on every other neighbour. When acting as a
 * metrics or net time server, tick counts elapsed time and triggers a path update or a clock seed
 * at each timeout. Neighbours are ticked in batches of at least 300 time units. The remote Urb
 * interface and its echo-list event are created on first use.
 */
using System.Collections.Generic;
using Tormeno.Net.Log;
using Tormeno.Net.Driver.URB;
using Tormeno.Net.FrontEnd;
using Tormeno.UDDB;

namespace Tormeno.Net
{
    class NodeServer : iNodeServer, iSyncObject, iLogger, iUser
    {
        /// <summary>
        /// connectDirection adds a direction only when none is present, so each direction has at
        /// most one entry.
        /// </summary>
        private List<Neighbour> nodes = new List<Neighbour>();
        private iRemoteClientInterface urb_ifc;
        private iClientEvent updateEchoMapEvent;
        private iEventRequest updateEchoMapRequest;

        private bool metrics_server;
        private int metrics_timer;
        private int metrics_timeout;

        private bool time_server;
        private int time_timer;
        private int time_timeout;

        /// <summary>
        /// Accumulates dt between neighbour ticks and is reset to 0 after each batch.
        /// </summary>
        private int timer;

        public NodeServer(iVirtualDevice dev, bool hub_mode)
        {
            Device = dev;
            Logger = new LogNode(dev.Logger, "node_server");
            HubMode = hub_mode;

            metrics_server = false;
            metrics_timeout = 300000;

            time_server = false;
            time_timeout = 1800000;

            AccessLevel = new AccessLevel(AccessLevel.eLevel.User);

            ActiveMode = true;
        }

        public bool ActiveMode { get; set; }

        public iLogNode Logger { get; private set; }

        public iVirtualDevice Device { get; private set; }

        public bool HubMode { get; private set; }

        /// <summary>
        /// Creates the interface, the event and its request once; later calls return at once
        /// because urb_ifc is already set.
        /// </summary>
        private void lazyInit()
        {
            if(urb_ifc!=null)
            {
                return;
            }

            urb_ifc = VirtualDeviceStuff.createRemoteInterface(Device, (iNetAddress)null, WellKnownStuff.getInterfaceID(WellKnownInterface.Urb), 0, this);
            updateEchoMapEvent = ClientFactory.make(urb_ifc.Interface, urb_ifc.Interface.Description.Events.getItem("UpdateEchoList"));
            updateEchoMapRequest = updateEchoMapEvent.createRequest(SystemUser.Instance, new MailAddress(0), 0);
        }

        public void connectDirection(int dir_id)
        {
            lazyInit();

            // In hub mode direction 0 gets no neighbour, so no task is ever queued for it.
            if (HubMode && dir_id == 0)
            {
                return;
            }

            Neighbour n = getNeighbour(dir_id);

            if(n == null)
            {
                n = new Neighbour(this, dir_id, urb_ifc, updateEchoMapEvent);
                nodes.Add(n);
            }

            // An existing neighbour is reused, and in active mode it is asked to go online again
            // on each connect.
            if(ActiveMode)
            {
                n.addTask(eNeighbourTask.Online);
            }
        }

        /// <summary>
        /// Disposes and removes the first neighbour with this direction; an unknown direction is
        /// ignored.
        /// </summary>
        public void disconnectDirection(int dirID)
        {
            for(int loop = 0; loop<nodes.Count;loop++)
            {
                if(nodes[loop].DirectionID == dirID)
                {
                    nodes[loop].Dispose();
                    nodes.RemoveAt(loop);
                    return;
                }
            }
        }

        public bool MetricsServer 
        { 
            get => metrics_server;
            set
            {
                if(value && !metrics_server)
                {
                    // With a timeout of 300000 the timer starts at 297000; setting true while
                    // already enabled keeps the current count.
                    metrics_timer = metrics_timeout - 3000;//first update will peform in 3 seconds
                }

                metrics_server = value;
            }
        }

        public int UpdateMetricsTimeout 
        { 
            get => metrics_timeout;
            set
            {
                // Values under 60000 are raised to 60000, so 1000 becomes 60000; the running timer
                // is not reset, so a lowered timeout can fire on the next tick.
                if(value < 60000)
                {
                    metrics_timeout = 60000;
                }
                else
                {
                    metrics_timeout = value;
                }
            }
        }

        public bool NetTimeServer
        {
            get => time_server;
            set
            {
                if (value && !time_server)
                {
                    time_timer = time_timeout - 3000;//first update will peform in 3 seconds
                }

                time_server = value;
            }
        }

        public int UpdateNetTimeTimeout
        {
            get => time_timeout;
            set
            {
                if (value < 60000)
                {
                    time_timeout = 60000;
                }
                else
                {
                    time_timeout = value;
                }
            }
        }

        public void updateEcho()
        {
            // Outside hub mode, one request carrying the echo map for direction 0 is sent through
            // the Urb interface; in hub mode each neighbour queues its own echo update.
            if(!HubMode)
            {
                if(updateEchoMapRequest==null)
                {
                    lazyInit();
                }

                updateEchoMapRequest.Args.getItem("echos").Value = (int)Device.Hub.getEchoMapPresentationViaDirection(0);
                updateEchoMapRequest.send();

                return;
            }

            for(int loop=0;loop<nodes.Count;loop++)
            {
                nodes[loop].addUpdateEchoTask();
            }
        }

        public AccessLevel AccessLevel { get; private set; }

        public void updateNetTime(int update_dir)
        {
            addTask(update_dir, eNeighbourTask.UpdateNetTime);
        }

        public void updateAbsPath(int update_dir)
        {
            addTask(update_dir, eNeighbourTask.UpdateAbsPath);
        }

        public void tick(int dt)
        {
            // A zero step would change nothing, so all timers are skipped.
            if(dt==0)
            {
                return;
            }

            if (MetricsServer)
            {
                metrics_timer += dt;

                if (metrics_timer >= metrics_timeout)
                {
                    metrics_timer = 0;

                    updateAbsPath(0);
                }
            }

            if (NetTimeServer)
            {
                time_timer += dt;

                if(time_timer >= time_timeout)
                {
                    time_timer = 0;

                    Device.NetClock.seedTime();
                }
            }

            timer += dt;

            // Neighbours are ticked only once 300 or more has built up, and they receive the whole
            // amount: steps of 100, 100 and 150 give one tick of 350.
            if(timer < 300)
            {
                return;
            }

            for(int loop=0;loop<nodes.Count;loop++)
            {
                nodes[loop].tick(timer);
            }

            timer = 0;
        }

        /// <summary>
        /// The neighbour on src_dir is skipped, so passing 0 reaches every neighbour unless one
        /// sits on direction 0.
        /// </summary>
        private void addTask(int src_dir, eNeighbourTask task)
        {
            for (int loop = 0; loop < nodes.Count; loop++)
            {
                if(nodes[loop].DirectionID == src_dir)
                {
                    continue;
                }

                nodes[loop].addTask(task);
            }
        }

        private Neighbour getNeighbour(int dir_id)
        {
            for(int loop=0;loop<nodes.Count;loop++)
            {
                if(nodes[loop].DirectionID == dir_id)
                {
                    return nodes[loop];
                }
            }

            return null;
        }
    }
}

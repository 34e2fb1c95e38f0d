/*
 * Maintains the map of remote devices reachable from the master hub and keeps it current by
 * exploring. Queries resolve virtual paths through the Map, while ping and refresh start
 * NetExplorer probes whose results come back to explored. explored adds, updates or removes the
 * device and, through updateDirection, probes each online neighbour direction. A refresh counts
 * its outstanding probes in refresh_request_count and runs its completers and the RefreshComplete
 * event when the count returns to zero. tick drives the explorer on every call and the devices in
 * 500 ms steps, and device events are re-raised as the topology's Event.
 */
using System;
using System.Collections.Generic;
using Tormeno.Net.Log;
using Tormeno.Net.Driver;
using Tormeno.Net.Driver.NODE;
using Tormeno.Net.Driver.Infra;
using Tormeno.Net.Driver.URB;
using Tormeno.Net.Map;

namespace Tormeno.Net
{
    public class NetTopology : iNetTopology, iSyncObject, iLogger
    {
        public iVirtualNet Net { get; private set; }
        public bool ActiveMode { get; set; }
        public int AutoPingTimeout { get; set; }

        public event TopologyEvent Event;

        public IEnumerable<iRemoteDevice> AllDevice { get { return map.getAllNode(); } }
        public iRemoteDevice Root { get { return map.RootNode; } }

        public iRemoteDevice getDevice(NetPath virtual_path)
        {
            return map.getNode(virtual_path);
        }

        /// <summary>
        /// The relative path is resolved from the hub above the origin, or from the origin itself
        /// when it has nothing at direction 0; the result is null when the origin is unknown.
        /// </summary>
        public iRemoteDevice getDevice(NetPath originVirtualPath, NetPath relative_path)
        {
            var orign = map.getNode(originVirtualPath);
            if(orign == null)
            {
                return null;
            }

            var upper = getNearestHub(orign);
            var node = upper.getNode(relative_path) as iRemoteDevice;

            return node;
        }

        private RemoteDevice getNearestHub(RemoteDevice dev)
        {
            if(dev == null)
            {
                return null;
            }

            var node = dev.getNode(0) as RemoteDevice;
            if(node != null)
            {
                return node;
            }

            return dev;
        }

        public iRemoteDevice getNearestDevice(NetPath virtual_path)
        {
            return map.getNearestNode(virtual_path);
        }

        /// <summary>
        /// The backward path is first turned into a forward path relative to the origin, then
        /// resolved like getDevice(origin, relative).
        /// </summary>
        public iRemoteDevice getSenderDevice(NetPath originVirtualPath, NetPath backpath)
        {
            if(originVirtualPath == null || backpath == null)
            {
                return null;
            }

            var path = convertBackward2ForwardPath(originVirtualPath, backpath);
            if(path != null)
            {
                return getDevice(originVirtualPath, path);
            }

            return null;
        }

        public iRemoteDevice addDevice(NetPath virtualPath, int direction)
        {
            return map.addNode(virtualPath, createDevice(virtualPath, direction), direction);
        }

        public bool removeDevice(NetPath virtualPath)
        {
            return map.removeNode(virtualPath);
        }

        public bool removeLink(NetPath virtualPath1, NetPath virtualPath2)
        {
            return map.unlink(virtualPath1, virtualPath2);
        }

        public bool removeLink(NetPath virtualPath)
        {
            return map.unlink(virtualPath);
        }

        public void clear()
        {
            map.clear();
        }

        public NetPath simplifyPath(NetPath virtualPath)
        {
            return map.simplifyPath(virtualPath);
        }

        public NetPath findPath(NetPath sourceVirtualPath, NetPath destinationVirtualPath)
        {
            if(sourceVirtualPath == null || destinationVirtualPath == null)
            {
                return null;
            }

            var path = map.findPath(sourceVirtualPath, destinationVirtualPath);
            if(path != null)
            {
                path.normalize();
            }
            return path;
        }

        public NetPath convertForward2BackwardPath(NetPath originVirtualPath, NetPath path)
        {
            if(originVirtualPath == null || path == null)
            {
                return null;
            }

            var node = map.getNode(originVirtualPath);
            if (node == null)
            {
                return null;
            }

            return node.f2bPath(path);
        }

        public NetPath convertBackward2ForwardPath(NetPath originVirtualPath, NetPath path)
        {
            if(originVirtualPath == null || path == null)
            {
                return null;
            }

            var node = map.getNode(originVirtualPath);
            if(node == null)
            {
                return null;
            }
            
            return node.b2fPath(path);
        }

        /// <summary>
        /// Every call fires RefreshStart, but a refresh already running only gains the completer;
        /// only the first call probes the root, with the count set to 1 for that probe.
        /// </summary>
        public void refresh(TopologyRefreshCompleter onComplete = null)
        {
            if(onComplete != null)
            {
                refresh_completer_list.Add(onComplete);
            }

            fireEvent(null, eTopologyEvent.RefreshStart, 0);

            if (refresh_request_count != 0)
            {
                return;
            }

            refresh_request_count = 1;

            explorer.explore(new NetPath(""), (p, dc, synopsis, inst, apath) => explored(p, dc, synopsis, inst, apath, true));
        }

        private List<TopologyRefreshCompleter> refresh_completer_list = new List<TopologyRefreshCompleter>();

        /// <summary>
        /// The result is applied without refresh bookkeeping; onComplete gets the device that
        /// explored returned, or null when none was added or updated.
        /// </summary>
        public void ping(NetPath path, TopologyPingCompleter onComplete = null)
        {
            explorer.explore(path, (p, dc, synopsis, inst, apath) =>
            {
                var e = explored(p, dc, synopsis, inst, apath, false);

                if(onComplete != null)
                {
                    onComplete(this, p, e);
                }
            });
        }

        public void hint(NetPath originVirtualPath, NetPath forward_path, NetPath backward_path, eTransportResultCode trc = eTransportResultCode.Delivery)
        {

        }

        private int ms_timer;

        public void tick(int dt/* ms */)
        {
            if(dt == 0)
            {
                return;
            }

            explorer.tick(dt);

            // Example: dt of 300 twice gives ms_timer 600, so each device ticks with 600 and 100
            // carries over.
            ms_timer += dt;
            if(ms_timer < 500)
            {
                return;
            }

            foreach (var dev in map.getAllNode())
            {
                dev.tick(ms_timer);
            }

            ms_timer -= 500;
        }

        public iLogNode Logger { get; private set; }

        public NetTopology(iVirtualNet net)
        {
            this.Net = net;

            this.Logger = new LogNode(net.Logger, "Map");

            this.ActiveMode = false;
            this.AutoPingTimeout = 60 * 1000; //ms

            // The root device sits at the empty path with direction 0 and gets a fixed device
            // card; the ping that follows explores it so its neighbours are discovered.
            this.map = new Map<RemoteDevice>(createDevice(new NetPath(), 0));
            map.RootNode.update( new DeviceCard(2), null, null, null );

            explorer = new NetExplorer(this);
            ping(map.RootNode.VirtualPath);
        }

        private Map<RemoteDevice> map;
        private NetExplorer explorer;

        private int refresh_request_count = 0;

        private iRemoteDevice addDevice(NetPath virtualPath, int direction, DeviceCard dc, NodeSynopsis synopsis, InstanceCard inst, Point apath)
        {
            var dev = createDevice(virtualPath, direction);
            dev.update(dc, synopsis, inst, apath);

            return map.addNode(virtualPath, dev, direction);
        }

        /// <summary>
        /// Applies one probe result for path and returns the device added or updated, or null.
        /// refresh_request says whether the probe belongs to a refresh, and it is passed on to
        /// every probe started here so the count stays balanced.
        /// </summary>
        private iRemoteDevice explored(NetPath path, DeviceCard dc, NodeSynopsis synopsis, InstanceCard inst, Point apath, bool refresh_request)
        {
            var dev = map.getNode(path);
            RemoteDevice updDev = null;
            int online_map;
            
            // With no synopsis only bit 0 is set, and updateDirection checks only directions 1 to
            // 15, so no neighbour counts as online and known ones are removed.
            if(synopsis == null)
            {
                online_map = 0b_0000_0001;
            }
            else
            {
                online_map = synopsis.online_direction;
            }

            // The loop runs once, or twice when an existing device had to be removed and is added
            // again below.
            for(;;)
            {
                if (dev == null)
                {
                    if (dc == null)
                    {
                        break;
                    }

                    // The low four bits of back_direction give the direction toward the parent;
                    // without a synopsis it is 0.
                    updDev = addDevice(path, (synopsis != null) ? synopsis.back_direction & 0b_1111 : 0, dc, synopsis, inst, apath) as RemoteDevice;
                    if(updDev == null)
                    {
                        // When the device cannot be attached, the map's nearest known path is
                        // extended by one element of the target and that intermediate node is
                        // probed first; known [1] and target [1,3,2] give [1,3]. If that is the
                        // target itself, the attempt stops.
                        var back_path = map.getNearestPath(path);
                        back_path.push_back(path[back_path.Length]);
                        if (back_path.Equals(path))
                        {
                            break;
                        }

                        explorer.explore(back_path, (p, _dc, _synopsis, _inst, _apath) => explored(p, _dc, _synopsis, _inst, _apath, refresh_request));

                        if (refresh_request)
                        {
                            refresh_request_count += 1;
                        }

                        break;
                    }

                    updateDirection(updDev, online_map, refresh_request);

                    break;
                }

                // A probe that found no device card removes the known device.
                if (dc == null)
                {
                    map.removeNode(path);
                }
                else
                {
                    // A device whose parent direction has changed is removed, and the loop runs
                    // again with dev null so it is added under its new direction.
                    if(dev.VirtualPath.Equals(path) && (synopsis == null ? 0 : synopsis.back_direction & 0b_1111) != dev.UpDirection)
                    {
                        removeDevice(path);

                        dev = null;

                        continue;
                    }

                    updDev = dev;

                    dev.update(dc, synopsis, inst, apath);

                    updateDirection(updDev, online_map, refresh_request);
                }
    
                break;
            }

            // This probe's own count is released whether or not it changed the map. The completers
            // are copied and the list cleared before they run, so a completer that calls refresh
            // starts a new refresh with its own list.
            if(refresh_request)
            {
                refresh_request_count -= 1;
                
                if(refresh_request_count == 0)
                {
                    var completers = new List<TopologyRefreshCompleter>(refresh_completer_list);
                    refresh_completer_list.Clear();
                    foreach(var onComplete in completers)
                    {
                        onComplete( this );
                    }

                    fireEvent(null, eTopologyEvent.RefreshComplete, 0);
                }
            }

            return updDev;
        }

        /// <summary>
        /// For each direction 1 to 15 except the one toward the parent, a clear bit removes that
        /// neighbour, and a set bit probes it when it is unknown or a refresh is running. Example:
        /// online_map 0b0110 marks directions 1 and 2 online.
        /// </summary>
        private void updateDirection(RemoteDevice dev, int online_map, bool refresh_request)
        {
            var origin_path = dev.VirtualPath;

            for (int direction = 1; direction < 16; ++direction)
            {
                if (dev.UpDirection == direction)
                {
                    continue;
                }

                var node = dev.getNode(direction) as RemoteDevice;

                var online = (online_map & (1 << direction)) != 0;
                if (!online)
                {
                    if(node != null)
                    {
                        map.removeNode(node);
                    }

                    continue;
                }

                if(node == null || refresh_request)
                {
                    var direction_path = NetPathStuff.concat(origin_path, direction);

                    explorer.explore(direction_path, (pth, dc, synopsis, inst, apath) => explored(pth, dc, synopsis, inst, apath, refresh_request));

                    if(refresh_request)
                    {
                        refresh_request_count += 1;
                    }
                }
 
            }
        }

        /// <summary>
        /// Each device is hooked to device_OnEvent here so its events reach the topology's Event.
        /// </summary>
        private RemoteDevice createDevice(NetPath virtualPath, int direction)
        {
            var rd = new RemoteDevice( this, virtualPath, direction);
            rd.OnEvent += device_OnEvent;

            return rd;
        }

        private void device_OnEvent(iRemoteDevice dev, eTopologyEvent eventID, int arg)
        {
            fireEvent(dev, eventID, arg);
        }

        private void fireEvent(iRemoteDevice dev, eTopologyEvent eventID, int arg)
        {
            if(Event != null)
            {
                Event(this, dev, eventID, arg);
            }
        }
    }

    public static class iNetTopologyStuff
    {
        /// <summary>
        /// Both devices must be non-null, since their paths are read directly.
        /// </summary>
        public static NetPath findPath(this iNetTopology self, iRemoteDevice src, iRemoteDevice dest)
        {
            return self.findPath(src.VirtualPath, dest.VirtualPath);
        }
    }
}

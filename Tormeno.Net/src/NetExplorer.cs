/*
 * Probes a remote node at a network path and reports what it learned through callbacks. explore
 * queues one Request per distinct path and joins later callers to a pending request for the same
 * path. tick, throttled to 50 ms steps, advances each request's state machine by one step and
 * removes finished ones. A request reads the device card, then the node synopsis, then the
 * instance card, and reads APath only when no instance card was obtained; a read that fails or
 * cannot be parsed leaves its value null. The method and property descriptors that every request
 * uses are resolved once in the constructor.
 */
using System;
using System.Collections.Generic;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Driver.URB;
using Tormeno.Net.Driver.Infra;
using Tormeno.Net.Driver.NODE;
using Tormeno.Net.Log;
using Tormeno.Net.Desc;
using Tormeno.UDDB;

namespace Tormeno.Net
{
    public class NetExplorer : iUser
    {
        /// <summary>
        /// One probe of one path; state starts at reqGetDevCard, the first enum value.
        /// </summary>
        private class Request
        {
            private enum eState
            {
                reqGetDevCard,
                waitGetDevCard,
                
                reqSynopsis,
                waitSynopsis,

                reqInstance,
                waitInstance,

                reqAPath,
                waitAPath,
            };

            private eState state;

            private Gears.GetAction getSynopsis;
            private Gears.GetAction getAPath;
            private Gears.CallAction getDevCard;
            private Gears.GetAction getInstance;

            private DeviceCard dc;
            private NodeSynopsis synopsis;
            private Point apath;
            private InstanceCard instance;

            private List<ExplorerResult> callbacks = new List<ExplorerResult>();

            /// <summary>
            /// The path is copied so later changes to the caller's NetPath do not move the request;
            /// all four actions share one address built from that copy.
            /// </summary>
            public Request( NetExplorer host, NetPath p, ExplorerResult cpl)
            {
                Host = host;
                Path = new NetPath(p);

                addCompleter(cpl);

                getDevCard = new Gears.CallAction(host.GetDeviceCardMethod, 0, Host);
                getSynopsis = new Gears.GetAction(host.SynopsisProperty, 0, Host);
                getInstance = new Gears.GetAction(host.InstanceProperty, 0, Host);
                getAPath = new Gears.GetAction(host.APathProperty, 0, Host);

                var addr = AddressFactory.create(Path);

                getDevCard.Address = addr;
                getSynopsis.Address = addr;
                getInstance.Address = addr;
                getAPath.Address = addr;

                // Reports the reachability outcome of the device card call to the topology:
                // success as a delivery hint, and transport-level results with their own code.
                getDevCard.onComplete = (act, rc, bp, tag) =>
                {
                    if (rc.Ok)
                    {
                        Host.Map.hint(null, Path, bp, eTransportResultCode.Delivery);
                    }

                    if (rc.isTransportCode())
                    {
                        Host.Map.hint(null,Path, bp, rc.getAsTransportCode());
                    }
                };
            }

            public NetExplorer Host { get; private set; }
            public NetPath Path { get; private set; }

            public void addCompleter( ExplorerResult cpl)
            {
                if (cpl == null)
                {
                    return;
                }
                callbacks.Add(cpl);
            }
            
            /// <summary>
            /// Advances at most one state per call and returns false once the callbacks have run,
            /// which tells NetExplorer.tick to drop the request. A start() that returns false
            /// leaves the state unchanged, so the start is retried on the next call.
            /// </summary>
            public bool tick()
            {
                switch (state)
                {
                    case eState.reqGetDevCard:
                        if(getDevCard.start() )
                        {
                            state = eState.waitGetDevCard;
                        }
                        
                        break;
                    case eState.waitGetDevCard:
                        if (getDevCard.Complete)
                        {
                            // Without a device card the probe stops here; callbacks get nulls for
                            // all four parts, which NetTopology.explored treats as no device at
                            // the path.
                            if(!getDevCard.Result.Ok )
                            {
                                complete();

                                return false;
                            }

                            dc = new DeviceCard();

                            try
                            {
                                getDevCard.RetValue.get( dc );
                            }
                            catch
                            {
                                // A card that cannot be parsed becomes null, but the probe still
                                // goes on to the synopsis.
                                dc = null;
                                Host.Map.Logger.write(Host, eLogType.Warn, "Ошибка при разборе DevicCard c адреса:" + Path);
                            }

                            state = eState.reqSynopsis;
                        }
                        break;

                    case eState.reqSynopsis:
                        if(getSynopsis.start() )
                        {
                            state = eState.waitSynopsis;
                        }

                        break;
                    case eState.waitSynopsis:
                        if(getSynopsis.Complete)
                        {
                            if(getSynopsis.Result.Ok)
                            {
                                synopsis = new NodeSynopsis();
                                try
                                {
                                    getSynopsis.Value.get( synopsis );
                                }
                                catch
                                {
                                    synopsis = null;
                                    Host.Map.Logger.write(Host, eLogType.Warn, "Ошибка при разборе NodeSynopsis c адреса:" + Path);
                                }
                            }

                            // The instance card is requested whether or not the synopsis
                            // succeeded.
                            state = eState.reqInstance;
                        }

                        break;

                    case eState.reqInstance:
                        instance = null;

                        if(getInstance.start())
                        {
                            state = eState.waitInstance;
                        }

                        break;
                    case eState.waitInstance:
                        if(getInstance.Complete)
                        {
                            if(getInstance.Result.Ok)
                            {
                                instance = new InstanceCard();
                                try
                                {
                                    instance.copyFrom(getInstance.Value );
                                }
                                catch(Exception ex)
                                {
                                    instance = null;
                                    Host.Map.Logger.write(Host, eLogType.Warn, "Ошибка при разборе InstanceCard c адреса:" + Path + ", exception:" + ex.ToString());
                                }
                            }

                            // A parsed instance card ends the probe, so apath stays null in that
                            // case.
                            if(instance != null)
                            {
                                complete();

                                return false;
                            }

                            state = eState.reqAPath;
                        }
                        break;

                    case eState.reqAPath:
                        if(getAPath.start())
                        {
                            state = eState.waitAPath;
                        }
                        break;
                    case eState.waitAPath:
                        if(getAPath.Complete)
                        {
                            if(getAPath.Result.Ok)
                            {
                                apath = new Point();
                                try
                                {
                                    getAPath.Value.get( apath);
                                }
                                catch( Exception )
                                {
                                    apath = null;
                                    Host.Map.Logger.write(Host, eLogType.Warn, "Ошибка при разборе APath c адреса:" + Path);
                                }
                            }

                            // Reached whether or not APath was read; completing here ends the
                            // request.
                            complete();

                            return false;
                        }
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }

                return true;
            }

            /// <summary>
            /// Callbacks run in the order they were added and are not cleared; the owner discards
            /// the request after this.
            /// </summary>
            private void complete()
            {
                foreach (var ecb in callbacks)
                {
                    ecb(Path, dc, synopsis, instance, apath);
                }
            }
        }

        /// <summary>
        /// Pending requests, at most one per path because explore merges duplicates.
        /// </summary>
        private List<Request> req_list = new List<Request>();

        private int timer;
        
        public NetExplorer(NetTopology map)
        {
            this.Map = map;

            AccessLevel = new AccessLevel( AccessLevel.eLevel.Guest );

            // The three remote interfaces are created on the master hub with no address; each
            // Request later sets the address on its own actions.
            var vic1 = VirtualDeviceStuff.createRemoteInterface(map.Net.MasterHub, (iNetAddress)null, WellKnownStuff.getInterfaceID(WellKnownInterface.Urb), 0, this);
            var vic2 = VirtualDeviceStuff.createRemoteInterface(map.Net.MasterHub, (iNetAddress)null, WellKnownStuff.getInterfaceID(WellKnownInterface.Node), 0, this);
            var vic3 = VirtualDeviceStuff.createRemoteInterface(map.Net.MasterHub, (iNetAddress)null, WellKnownStuff.getInterfaceID(WellKnownInterface.Infra), 0, this);

            GetDeviceCardMethod = vic1.Interface.Methods.getItem("getDevCard");

            SynopsisProperty = vic2.Interface.Properties.getItem("Synopsis");
            InstanceProperty = vic3.Interface.Properties.getItem("instance");
            APathProperty = vic1.Interface.Properties.getItem("APath");
        }

        public NetTopology Map { get; set; }

        /// <summary>
        /// Matching uses NetPath.Equals; a null completer still creates or keeps a request and just
        /// adds no callback.
        /// </summary>
        public void explore(NetPath path, ExplorerResult completer)
        {
            foreach (var r in req_list)
            {
                if (r.Path.Equals(path))
                {
                    r.addCompleter(completer);
                    return;
                }
            }

            var newRequest = new Request(this, path, completer);
            req_list.Add(newRequest);
        }

        public iClientMethod GetDeviceCardMethod { get; private set; }

        public iClientProperty SynopsisProperty { get; private set; }
        public iClientProperty InstanceProperty { get; private set; }
        public iClientProperty APathProperty { get; private set; }

        public void tick(int dt/* ms */)
        {
            // Example: with dt of 120 the call runs one step and keeps 70, so a large dt still
            // yields only one step per call.
            timer += dt;
            if(timer < 50)
            {
                return;
            }
            timer -= 50;

            for(var i=0; i<req_list.Count; ++i)
            {
                var req = req_list[i];

                if(req.tick())
                {
                    continue;
                }

                // Removal swaps the last request into slot i and shrinks the list, so request
                // order is not kept; --i makes the loop step the swapped-in request in the same
                // pass.
                req_list[i] = req_list[req_list.Count - 1];
                req_list.RemoveAt(req_list.Count - 1);
                --i;
            }
        }

        /// <summary>
        /// The explorer passes itself as the user when it creates the remote interfaces, and this
        /// is the level it reports.
        /// </summary>
        public AccessLevel AccessLevel { get; private set; }
    }

}

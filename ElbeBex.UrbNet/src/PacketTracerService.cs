/*
 * Gives async access to a virtual net's tracer and master hub. Each public call runs its Internal
 * counterpart on this object's dispatcher through InvokeAsync and returns the resulting task. Each
 * Internal method calls VerifyAccess first, so it throws if run on any other thread. The service
 * lists trace destinations, opens a PacketObserver for one destination and snapshots the hub's
 * per-direction counters.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Tormeno.Net;
using static Tormeno.Net.PacketTracer;
using NLog;

namespace ElbeBex.UrbNet
{
    public class PacketTracerService : System.Windows.Threading.DispatcherObject, IPacketTracerService
    {
        private readonly iVirtualNet _defaultNet;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        
        public PacketTracerService(iVirtualNet defaultNet)
        {
            _logger.Trace("Create packet trace service");
            _defaultNet = defaultNet;
        }
        public bool IsDisposed { get; private set; }
        /// <summary>
        /// Sets IsDisposed and logs on a task-pool thread, and releases nothing else.
        /// </summary>
        public Task DisposeAsync()
        {
            return Task.Factory.StartNew(() =>
                {
                    IsDisposed =true;
                    _logger.Trace("Disposed packet trace service");
                });
        }
        public Task<string[]> GetTraceDestination()
        {
            return  Dispatcher.InvokeAsync(() => InternalGetTraceDestination()).Task;
            
        }

        private string[] InternalGetTraceDestination()
        {
            VerifyAccess();
            TraceMap traceMap = _defaultNet.Tracer.getTraceMap();
            // A null trace map is logged and thrown as a plain Exception, which faults the task
            // that GetTraceDestination returns.
            if (traceMap == null)
            {
                _logger.Error("Couldn't get packet tracer desctinations: net map is NULL");
                throw new Exception("Couldn't get packet tracer. Net map is null");
            }
            return traceMap.Items.ToArray();
        }
        public Task<IPacketObserver> CreatePacketTracer(string destination)
        {
            return  Dispatcher.InvokeAsync(()=> InternalCreatePacketTracer(destination)).Task;
        }

        private IPacketObserver InternalCreatePacketTracer(string destination)
        {
            VerifyAccess();
            try
            {
                _logger.Trace("Try create packet tracer for {0} destination", destination);
                // Any failure is logged and rethrown unchanged, including PacketObserver's
                // ArgumentNullException for a null destination.
                return new PacketObserver(_defaultNet.Tracer.subscribe(destination),destination);
            }
            catch (Exception e)
            {
                _logger.Error(e,"Exception occure when create packet tracer for {0} destination",destination);
                throw;
            }
        }

        public Task<HubStatistic> GetStatistic()
        {
            return Dispatcher.InvokeAsync(() => InternalGetStatistic()).Task;
        }
        private HubStatistic InternalGetStatistic()
        {
            VerifyAccess();
            try
            {
                var result = new HubStatistic();
                // DirectionCount counts the bound directions, not their ids: a port bound after a gap
                // sits past it, so every direction id is looked at.
                int count = Tormeno.Net.Pipeline.TransportNode.MaxDirectionCount;
                // The array is sized to the maximum, so Dirs.Length is always that constant. For
                // example, with directions only at ids 0 and 2, Dirs[1] is null.
                result.Dirs = new DirectionStat[count];
                for (int i = 0; i < count; i++)
                {
                    var dir = _defaultNet.MasterHub.Hub.Node.getDirection(i);
                    if (dir != null)
                    {
                        // Each DirectionStat reads its counters once here, so later traffic does
                        // not change the result.
                        result.Dirs[i] = new DirectionStat(dir, i);
                    }
                }
                return result;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Exception occure when get hub statistic");
                throw;
            }
        }
    }
}

/*
 * Keeps a registry of port explorers, each with a unique Type, and a list of port holders, and
 * drives both from one periodic tick. Each tick goes first to every explorer and then to every
 * holder, and the receive and transmit passes follow the same order. Every RefreshTime
 * milliseconds of accumulated time, tick also checks every holder: an open port is left alone, any
 * other port is closed and released, and a holder without a port is offered to the explorers in
 * registration order until one takes it.
 */
using System;
using System.Collections.Generic;

using Tormeno.Net.Log;
using Tormeno.Net.Ports;
namespace Tormeno.Net
{
    public class PortManager : iPortExplorer, iSyncNetObject
    {
        public void registerAllWellKnownPortExplorer()
        {
            registerPortExplorer(new FTDIPortExplorer(Logger));
            registerPortExplorer(new RS232PortExplorer(Logger));
            registerPortExplorer(new UDPPortExplorer(Logger));
            registerPortExplorer(new RawUDPPortExplorer(Logger));
        }


        readonly List<iPortExplorer> explorers = new List<iPortExplorer>();
        public PortManager(iLogNode parentLog)
        {
            Logger = new LogNode(parentLog, ToString());
            RefreshTime = 5000;
            // Starting the timer 1000 ms short of RefreshTime makes the first refresh happen after
            // one second of ticks instead of the full five.
            timer = RefreshTime - 1000;
        }
        public void registerPortExplorer(iPortExplorer exp)
        {
            // The duplicate check goes through getExplorer, which returns null for a null Type, so
            // an explorer whose Type is null is never rejected here.
            if (getExplorer(exp.Type) != null)
                throw new Exception("PortExplorer c таким типом уже зарегистрирован. Type:" + exp.Type);
            explorers.Add(exp);
        }
        public iPortExplorer getExplorer(string typeName)
        {
            if (typeName == null)
                return null;
            foreach (var ex in explorers)
            {
                if (ex.Type == typeName)
                    return ex;
            }
            return null;
        }

        public iPortExplorer getExplorer<T>() where T : class, iPortExplorer
        {
            // The scan runs in registration order, so the first explorer that can be cast to T is
            // returned, even if later ones match too.
            foreach (var ex in explorers)
            {
                var t = ex as T;
                if (t != null)
                    return (iPortExplorer)t;
            }
            return null;
        }


        public iPort createPort(string type, string portID = null)
        {
            var exp = getExplorer(type);
            if (exp == null)
                return null;
            var p = exp.createPort();
            // A null or empty portID keeps whatever identifier the explorer assigned to the new
            // port.
            if (!string.IsNullOrEmpty(portID))
                p.PortID = portID;
            return p;
        }

        public IEnumerable<iPortExplorer> AllExplorers { get { return explorers; } }
        public void tick(int dt)
        {
            for (int i = 0; i < explorers.Count; i++)
                explorers[i].tick(dt);

            for (int i = 0; i < holders.Count; i++)
                holders[i].tick(dt);

            // A zero dt still ticks every explorer and holder, but it never advances the refresh
            // timer.
            if (dt == 0)
                return;
            timer += dt;
            if (timer >= RefreshTime)
            {
                // The timer is reset to zero, not reduced by RefreshTime, so any overshoot is
                // dropped: with 5000, a timer of 4900 plus a dt of 300 reaches 5200 and restarts
                // at 0.
                timer = 0;
                // On refresh, a holder whose port is not open (closed or failed) has the port closed
                // and released. A holder with no port is offered to the explorers to be charged.
                foreach (var h in holders)
                {
                    if (h.Port != null)
                    {
                        if (h.Port.State != ePortState.Opened)
                        {
                            h.Port.close();
                            h.charge(null);
                        }
                    }
                    else chargeHolder(h);
                }
            }
        }

        public iLogNode Logger { get; }

        public string Type
        {
            get { return "any"; }
        }

        public int RefreshTime { get; set; }
        private int timer;

        private List<iPortHolder> holders = new List<iPortHolder>();
        public iPortHolder createHolder(string portID = null, byte priority = 127)
        {
            return new PortHolder(this, null, priority);
        }

        public iPort createPort()
        {
            return null;
        }

        public void addPortHolder(iPortHolder holder)
        {
            holders.Add(holder);
            // The list is sorted again after every insertion, using the holders' own default
            // ordering, so the ticks and refresh always visit holders in that order.
            holders.Sort();
        }
        void iPortExplorer.removePortHolder(iPortHolder holder)
        {
            holders.Remove(holder);
        }

        public bool chargeHolder(iPortHolder holder)
        {
            // The first explorer whose chargeHolder returns true ends the search, so explorers
            // registered earlier take priority.
            foreach (var ex in explorers)
            {
                if (ex.chargeHolder(holder))
                    return true;
            }
            return false;
        }


        public void tick_rx()
        {
            for (int i = 0; i < explorers.Count; i++)
                explorers[i].tick_rx();
            for (int i = 0; i < holders.Count; i++)
                holders[i].tick_rx();
        }
        public void tick_tx()
        {
            for (int i = 0; i < explorers.Count; i++)
                explorers[i].tick_tx();
            for (int i = 0; i < holders.Count; i++)
                holders[i].tick_tx();
        }
    }
}

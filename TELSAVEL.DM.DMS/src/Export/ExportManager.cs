/*
 * Builds the export side from a configuration: it creates transport ports (RS-232 or TCP server)
 * and wraps each port in an exporter object. It then fans periodic ticks and status notifications
 * out to those exporters. load must run first, because it fills the three lists that tick, the
 * status callbacks and Dispose walk. Each exporter gets its own port and a reference to the
 * manager. The manager also acts as the logger for port-creation failures, through the DM's ports
 * log channel. Navigation exporters are exposed so the navigation service can subscribe them to
 * navigation sources.
 */
using System;
using System.Collections.Generic;
using TELSAVEL.DM.DMS.Conf;
using TELSAVEL.DM.DMS.Export.Port;
using Tormeno.Net;
using Tormeno.Net.Log;

namespace TELSAVEL.DM.DMS.Export
{
    public class ExportManager : iSyncObject, IDisposable, iLogger
    {
        #region Свойства менеджера экспорта
        /// <summary>
        /// Holds every port created in load, whether an ILS exporter or a navigation exporter uses
        /// it. Ports are ticked before the exporters and disposed after them.
        /// </summary>
        private readonly List<iExportPort> ports = new List<iExportPort>();
        private readonly List<iIlsExporter> ils_exporters = new List<iIlsExporter>();
        private readonly List<iNavExporter> nav_exporters = new List<iNavExporter>();
        #endregion

        #region Конструкторы

        public ExportManager(DM dms)
        {
            DM = dms;
        }


        #endregion

        #region Свойства

        public DM DM { get; private set; }

        public IReadOnlyList<iIlsExporter> IlsExporters
        {
            get { return ils_exporters; }
        }

        public IReadOnlyList<iNavExporter> NavExporters
        {
            get { return nav_exporters; }
        }
        #endregion

        /// <summary>
        /// Creates exporters in three passes. An entry whose port could not be built is skipped,
        /// with only the log entry written by makePort, so the exporter lists can be shorter than
        /// the configuration. Calling load again appends a second set instead of replacing the
        /// first.
        /// </summary>
        public void load(Configuration cfg)
        {
            foreach (IPConf ipc in cfg.IPs)
            {
                // IP entries are used only with an RS-232 port. Entries with other port types are
                // ignored without any log entry.
                if (ipc.Port != null && ipc.Port.Type == ePortType.Rs232)
                {
                    iExportPort port = makePort(ipc.Port);
                    if (port != null)
                    {
                        ports.Add(port);
                        IlsIp1 iip = new IlsIp1(this, ipc, port);
                        ils_exporters.Add(iip);
                    }
                }
            }

            foreach (IP2Conf ip2c in cfg.IP2s)
            {
                if (ip2c.Port != null)
                {
                    iExportPort port = makePort(ip2c.Port);
                    if (port != null)
                    {
                        ports.Add(port);
                        IlsIp2 iip = new IlsIp2(this, ip2c, port);
                        ils_exporters.Add(iip);
                    }
                }
            }

            foreach (NavRdfIPConf rdfconf in cfg.RDFIP)
            {
                // RDF entries bypass makePort. A TCP server port config is built from the entry's
                // TCP port number, so an exception thrown by the port constructor here propagates
                // out of load instead of being logged.
                if( rdfconf.Source != eNavSource.Disabled)
                {
                    PortConf pc = new PortConf()
                    {
                        Option = rdfconf.TCPPort.ToString(),
                        Priority = 127,
                        Type = ePortType.TcpServer,
                        Title = "Port for RDF IP " + rdfconf.Source.ToString()
                    };
                    TCPServerPort port = new TCPServerPort(this, pc);
                    ports.Add(port);
                    RDFIP rdfip = new RDFIP(this, port, rdfconf);
                    nav_exporters.Add(rdfip);
                }
            }

        }

        /// <summary>
        /// Exporters are disposed before the ports they were built on.
        /// </summary>
        public void Dispose()
        {
            foreach (iIlsExporter iip in ils_exporters)
                iip.Dispose();
            foreach (iNavExporter ine in nav_exporters)
                ine.Dispose();

            ils_exporters.Clear();
            nav_exporters.Clear();

            foreach (iExportPort port in ports)
                port.Dispose();

            ports.Clear();
        }

        /// <summary>
        /// A zero interval is ignored entirely. Ports tick before the exporters within the same
        /// call.
        /// </summary>
        public void tick(int dt)
        {
            if( dt == 0) return;
            
            foreach (iExportPort port in ports)
            {
                port.tick(dt);
            }
            foreach (iIlsExporter iip in ils_exporters)
            {
                iip.tick(dt);
            }
            foreach(iNavExporter ine in nav_exporters)
            {
                ine.tick(dt);
            }
        }

        public void groupStatusUpdated(Group g)
        {
            foreach (iIlsExporter iip in ils_exporters)
            {
                iip.groupStatusUpdated(g);
            }
        }
        /// <summary>
        /// Forwards to objectRankUpdated on ILS exporters only. Navigation exporters receive no
        /// object notifications.
        /// </summary>
        public void objectStatusUpdated(Object g)
        {
            foreach (iIlsExporter iip in ils_exporters)
            {
                iip.objectRankUpdated(g);
            }
        }

        /// <summary>
        /// Returns null for ePortType.None and for any port whose construction throws, including
        /// unsupported types. The exception is logged at Info level with the port type and option,
        /// so callers must check for null.
        /// </summary>
        private iExportPort makePort(PortConf pc)
        {
            try
            {
                switch (pc.Type)
                {
                    case ePortType.None:
                        return null;
                    case ePortType.Rs232:
                        return new ComPort(this, pc);
                    case ePortType.TcpServer:
                        return new TCPServerPort(this, pc);
                    default:
                        throw new ArgumentOutOfRangeException("Не поддерживаемый тип порта " + pc.Type);
                }
            }
            catch (Exception e)
            {
                Logger.write(null, eLogType.Info, string.Format("Исключение при создании порта экспорта {0}({1}): {2}", pc.Type, pc.Option, e));
            }
            return null;
        }
        #region iLogger

        public iLogNode Logger
        {
            get { return DM.Dependencies.PortsLogChannel; }
        }

        #endregion
    }
}

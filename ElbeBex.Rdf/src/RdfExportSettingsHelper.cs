/*
 * Extension methods on IRdfExportService for the UI and callers that hold an exporter id.
 * PrintName and PrintSettings find the exporter in a fresh GetExist snapshot. PrintName returns
 * its type name, and PrintSettings rebuilds the typed settings from the stored Custom text to
 * print them. The two Add methods create settings with a new Guid and the type's default custom
 * settings, add them to the service and return the Guid for later lookups.
 */
using System;
using System.Linq;

namespace ElbeBex.Rdf
{
    public static class RdfExportSettingsHelper
    {
       

        /// <summary>
        /// Returns null for an unknown id, otherwise the enum name of the exporter type.
        /// </summary>
        public static string PrintName(this IRdfExportService src, Guid id)
        {
            var info = src.GetExist().FirstOrDefault(d => d.Id == id);
            if (info == null)
                return null;
            return info.Settings.Type.ToString();
        }

        /// <summary>
        /// Returns null for an unknown id. Custom is loaded into the settings class for the
        /// exporter type and printed with that class's ToString; any other type throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string PrintSettings(this IRdfExportService src, Guid id)
        {
            var info = src.GetExist().FirstOrDefault(d => d.Id == id);
            if (info == null)
                return null;

            switch (info.Settings.Type)
            {
                case RdfExportType.TcpIp:
                    TcpIpRdfSettings tcpIpRdfSettings = new TcpIpRdfSettings();
                    tcpIpRdfSettings.Load(info.Settings.Custom);
                    return tcpIpRdfSettings.ToString();
                case RdfExportType.Arp95:
                    Arp95Settings arp95Settings = new Arp95Settings();
                    arp95Settings.Load(info.Settings.Custom);
                    return arp95Settings.ToString();
            }
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Adds an ARP95 exporter with default settings serialized into Custom. devicePath may be
        /// null.
        /// </summary>
        public static Guid AddArpExporter(this IRdfExportService svc,string devicePath=null)
        {
            var arp95Settings = Arp95Settings.GetDefaultSettings();
            var settings = new RdfExportSettings
                               {
                                   Id = Guid.NewGuid(),
                                   Type = RdfExportType.Arp95,
                                   Custom = arp95Settings.Save(),
                                   DevicePath = devicePath,
                               };
            // The Arp95 type always makes AddExporter create an exporter, so the returned Id can
            // be used with PrintName or RemoveExporter.
            svc.AddExporter(settings);
            return settings.Id;
        }

        /// <summary>
        /// The default TCP/IP settings have no LocalAddress, so the new exporter only sets its
        /// description and opens no listener until an address is set through UpdateSettings.
        /// </summary>
        public static Guid AddTcpIpExporter(this IRdfExportService svc, string devicePath = null)
        {
            var tcpIpRdfSettings = TcpIpRdfSettings.GetDefaultSettings();
            var settings = new RdfExportSettings
                               {
                                   Id = Guid.NewGuid(),
                                   Type = RdfExportType.TcpIp,
                                   Custom = tcpIpRdfSettings.Save(),
                                   DevicePath = devicePath,
                               };
            svc.AddExporter(settings);
            return settings.Id;
        }
    }

}

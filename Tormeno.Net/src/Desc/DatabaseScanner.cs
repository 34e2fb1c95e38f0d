namespace Tormeno.Net.Desc
{
    /// <summary>
    /// Walks a device library: each device, then (when the visitor accepts the device) its
    /// interfaces, then (when it accepts the interface) the interface's types, defines,
    /// properties, methods and events.
    /// </summary>
    public static class DatabaseScanner
    {
        public static void rescan(iDeviceLibrary lib, iDatabaseVisitor visitor)
        {
            visitor.begin();
            foreach (var dev in lib.Devices)
            {
                if (!visitor.visit(dev)) continue;
                foreach (var ifc in dev.Interfaces)
                {
                    if (!visitor.visit(ifc)) continue;
                    foreach (var t in ifc.Types.Items) visitor.visit(t);
                    foreach (var d in ifc.Defines.Items) visitor.visit(d);
                    foreach (var p in ifc.Properties.Items) visitor.visit(p);
                    foreach (var m in ifc.Methods.Items) visitor.visit(m);
                    foreach (var e in ifc.Events.Items) visitor.visit(e);
                }
            }
            visitor.complete();
        }
    }
}

/*
 * Builds the diagnostic model for a device library and keeps a log of loading errors. The
 * constructor first requires the Diag interface to be described in the library and throws if it is
 * missing. It then wraps each device that implements Diag, except the abstract device, in a
 * Model.Device indexed by VID. Each model device receives this library; _addLoadingException
 * appends to the log that Exceptions exposes.
 */
using System.Collections.Generic;
using System.Linq;

using Tormeno.Net.Gears;
using Tormeno.Net.Desc;
using Tormeno.UDDB;
using Tormeno.Net.Libs;

namespace Tormeno.Net.Service.Diag
{
    public class Library : iExceptionLogger<DiagnosticException>
    {
        public Library(iDeviceLibrary dl)
        {
            ExceptionLog = new ExceptionLog<DiagnosticException>();
            DeviceLibrary = dl;

            // If this lookup fails, the constructor throws before any device is indexed.
            var dl_diag_if = dl.getInterface(0, WellKnownStuff.getInterfaceID(WellKnownInterface.Diag));
            if (dl_diag_if == null)
            {
                throw new DescriptionDependeciesException("Не найдено описание интерфейса " + WellKnownStuff.getInterfaceName(WellKnownInterface.Diag), null);
            }

            foreach (var e in dl.Devices)
            {
                if (e.VID == WellKnownStuff.getDeviceVid(WellKnownDevice.AbstractDevice))
                {
                    continue;
                }
                if (e.getInterface(WellKnownStuff.getInterfaceID(WellKnownInterface.Diag)) == null)
                {
                    continue;
                }
                // Dictionary.Add throws if two qualifying devices share a VID.
                devices.Add(e.VID, new Model.Device(this, e));
            }
        }

        public iDeviceLibrary DeviceLibrary { get; private set; }
        public IEnumerable<DiagnosticException> Exceptions { get { return ExceptionLog.Exceptions; } }

        private Dictionary<int, Model.Device> devices = new Dictionary<int, Model.Device>();
        public IEnumerable<Model.Device> Devices { get { return devices.Values; } }

        public Model.Device getDevice(int vid)
        {
            Model.Device result;
            if (!devices.TryGetValue(vid, out result))
                return null;
            return result;
        }

        public Model.Device getDevice(string name)
        {
            // A linear search that returns the first device with this name, or null.
            return devices.Values.FirstOrDefault(d => d.Name == name);
        }

        public int getDeviceCount()
        {
            return devices.Count;
        }

        public void _addLoadingException(DiagnosticException e)
        {
            ExceptionLog.addException(e);
        }

        public iExceptionLog<DiagnosticException> ExceptionLog { get; }
    }
}

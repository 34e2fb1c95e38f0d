using System.IO.Ports;

namespace Tormeno.Net.Ports
{
    public static class SerialPortStuff
    {
        extension(SerialPort port)
        {
            /// <summary>
            /// The line that powers and enables the device's serial interface: the RTS line.
            /// </summary>
            public bool TelsavelEnable
            {
                get { return port.RtsEnable; }
                set { port.RtsEnable = value; }
            }
        }
    }
}

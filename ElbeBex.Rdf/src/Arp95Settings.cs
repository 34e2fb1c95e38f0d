/*
 * Holds the serializable ARP-95 export settings: protocol type, serial port name and baud rate. A
 * new instance defaults to 9600 baud, no port and the enum's default type.
 */
using System;

namespace ElbeBex.Rdf
{
    public class Arp95Settings : JsonStringSerializable
    {
        public Arp95Type Type { get; set; }

        public string SerialPort { get; set; }

        public int BaudRate { get; set; }

        public Arp95Settings()
        {
            BaudRate = 9600;
        }

        public static Arp95Settings GetDefaultSettings()
        {
           return new Arp95Settings();
        }

        public override string ToString()
        {
            return string.Format(RS.Arp95Settings_ToString, Type, SerialPort, BaudRate);
        }
    }
}

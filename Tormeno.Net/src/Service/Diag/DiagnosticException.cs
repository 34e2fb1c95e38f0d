/*
 * Describes an error in the DIAG service description, with optional references to the device,
 * channel and cause it concerns. ToString names the most specific one set, as
 * Device.Channel.Cause, Device.Channel or Device, then adds the message and the inner exception.
 */
using Tormeno.Net.Desc;
using System;
using System.Text;

namespace Tormeno.Net.Service.Diag
{
    public class DiagnosticException : Exception
    {
        public DiagnosticException(string msg, Exception inner = null) : base(msg, inner)
        {
        }

        public Model.Device Device { get; set; }
        public Model.Channel Channel { get; set; }
        public Model.Cause Cause { get; set; }

        public override string ToString()
        {
            var sb = new StringBuilder(1024);
            sb.Append("Ошибка в описании сервиса DIAG для ");
            // These branches also read the Device and Channel names, so Device must be set
            // whenever Channel or Cause is set.
            if (Cause != null)
                sb.Append("причины ").Append(Device.Name).Append('.').Append(Channel.Name).Append('.').Append(Cause.Name);
            else if (Channel != null)
                sb.Append("канала ").Append(Device.Name).Append('.').Append(Channel.Name);
            else if (Device != null)
                sb.Append("устройства ").Append(Device.Name);
            sb.Append(" - ").Append(this.Message);
            if (InnerException != null)
            {
                sb.Append("\nInnerException:").Append(InnerException.ToString());
            }
            return sb.ToString();
        }

    }
}

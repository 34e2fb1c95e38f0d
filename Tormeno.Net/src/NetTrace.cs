/*
 * Traces packets flowing into a chain by splicing a probe between the chain and its input link.
 * implant saves the chain's current input in the probe and makes the probe the chain's input, so
 * recv and send pass through the probe. The probe forwards to the saved link and logs at trace
 * level, and amputate puts the saved link back.
 */
using Tormeno.Net.Log;
using Tormeno.Net.Gears;
using Tormeno.Net.Desc;

namespace Tormeno.Net
{
    public class TraceProbe : iChain, iLink
    {
        private iLogNode log;
        
        public bool TraceRX { get; set; }
        public bool TraceTX { get; set; }

        public TraceProbe(iLogNode log, bool rx = true, bool tx = true)
        {
            this.log = log;

            this.TraceRX = rx;
            this.TraceTX = tx;
        }

        public iChain Patient { get; set; }

        public iLink Input { get; set; }

        public iPacket recv()
        {
            if(Input == null)
            {
                return null;
            }

            var pkt = Input.recv();
            if (pkt != null && TraceRX)
            {
                log.write("Probe rx:", eLogType.Trace, pkt.ToString());
            }

            return pkt;
        }

        public bool send(iPacket pkt)
        {
            if (Input == null)
            {
                return false;
            }

            // Only packets the underlying link accepted are logged as sent.
            if (!Input.send(pkt))
            {
                return false;
            }

            if (TraceTX)
            {
                log.write("Probe tx:", eLogType.Trace, pkt.ToString());
            }

            return true;
        }
    }

    public static class ProbeStuff
    {
        /// <summary>
        /// Re-implanting first restores the previous patient; a patient with no input is refused
        /// and the probe stays detached.
        /// </summary>
        public static bool implant(this TraceProbe self, iChain patient)
        {
            if(self.Patient != null)
            {
                amputate(self);
            }

            if(patient.Input == null)
            {
                return false;
            }

            self.Patient = patient;
            self.Input = patient.Input;
            patient.Input = self;

            return true;
        }

        public static bool amputate(this TraceProbe self)
        {
            if(self.Patient == null)
            {
                return false;
            }

            // Restores the link saved at implant time; the probe's Input keeps pointing at it
            // afterwards.
            self.Patient.Input = self.Input;
            self.Patient = null;

            return true;
        }
    }
}

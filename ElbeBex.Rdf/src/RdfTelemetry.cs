/*
 * Turns a telemetry instance into typed values by handing the nested measurements, time and alarm
 * state to their own deserializers and deriving the self-control flag from a string.
 */
using System;
using ElbeBex.UrbNet;

namespace ElbeBex.Rdf
{
    //new style data
    public class RdfWorkDateTime : IUrbDeserializable
    {
        public TimeSpan DateTime { get; set; }

        public void DeserializeFrom(global::Tormeno.Net.Desc.Instance inst)
        {
            // Each count is cast to int before building the span; for example, 1, 2, 3 and 4 give
            // 1.02:03:04.
            int d = (int)inst.Value.CountOfDay;
            int h = (int)inst.Value.CountOfHour;
            int m = (int)inst.Value.CountOfMinute;
            int s = (int)inst.Value.CountOfSecond;
            
            DateTime = new TimeSpan(d, h, m, s);
        }
    }

    public class RdfTelemetry : IUrbDeserializable
    {
        private RdfWorkDateTime _workTime;
       
        /// <summary>
        /// The nested objects are created here because DeserializeFrom fills them in place rather
        /// than replacing them.
        /// </summary>
        public RdfTelemetry()
        {
            Measurement = new RdfMeasurement();
            AlarmState = new RdfAlarmStateExtended();
            _workTime = new RdfWorkDateTime();
        }

        public RdfMeasurement Measurement { get; set; }
        public TimeSpan WorkTime { get; set; }

        public RdfAlarmStateExtended AlarmState { get; set; }
        public bool IsSelfControlEnabled { get; set; }

        public void DeserializeFrom(global::Tormeno.Net.Desc.Instance inst)
        {
            Measurement.DeserializeFrom(inst.Value.measurements);

            _workTime.DeserializeFrom(inst.Value.time);
            WorkTime = _workTime.DateTime;
            
            AlarmState.DeserializeFrom(inst.Value.localAlarmState);
            // Only the exact lowercase string running sets the flag; any other value clears it.
            IsSelfControlEnabled = (string)inst.Value.selfControlState == "running";
        }
    }
}

/*
 * Reads a self-control result for a five-antenna direction finder from a deserialized Instance,
 * copying the alarm states of the reference channel, comparison channel and antennas one to five,
 * then deriving summary flags from them. The antenna type and A6 to A9 are fixed values.
 */
using Tormeno.Net.Desc;
using ElbeBex.UrbNet;

namespace ElbeBex.Rdf
{
    public class RdfSelfControlData : IUrbDeserializable, IRdfSelfControlData
    {
        public AntennTypeEnum AntennType => AntennTypeEnum.Ecp5ant;

        public RdfAlarmStateEnum RefChan { get; set; }
        public RdfAlarmStateEnum CompChan { get; set; }
        public RdfAlarmStateEnum RdfUkError { get; set; }
        public RdfAlarmStateEnum Antenns { get; set; }
        public RdfAlarmStateEnum A1 { get; set; }
        public RdfAlarmStateEnum A2 { get; set; }
        public RdfAlarmStateEnum A3 { get; set; }
        public RdfAlarmStateEnum A4 { get; set; }
        public RdfAlarmStateEnum A5 { get; set; }
        /// <summary>
        /// A6 to A9 always report None, so they never affect HasAntenError.
        /// </summary>
        public RdfAlarmStateEnum A6 => RdfAlarmStateEnum.None;
        public RdfAlarmStateEnum A7 => RdfAlarmStateEnum.None;
        public RdfAlarmStateEnum A8 => RdfAlarmStateEnum.None;
        public RdfAlarmStateEnum A9 => RdfAlarmStateEnum.None;

        public string SolutionString { get; set; }
        public bool HasErrors { get; set; }
        public bool HasAntenError { get; set; }
        public bool IsSelfControlResultReady { get; set; }

        public void DeserializeFrom(Instance inst)
        {
            // Only an exact, case-sensitive match gives true; any other value gives false.
            IsSelfControlResultReady = (string)inst.Value.selfControlResult == "escrReady";

            // One parser object is reused, and its Value is copied into a property right after
            // each DeserializeFrom call.
            var d = new RdfAlarmState();
            d.DeserializeFrom(inst.Value.refChan);
            RefChan = d.Value;
            d.DeserializeFrom(inst.Value.compChan);
            CompChan = d.Value;
            d.DeserializeFrom(inst.Value.antenns);
            Antenns = d.Value;
            d.DeserializeFrom(inst.Value.antenna1);
            A1 = d.Value;
            d.DeserializeFrom(inst.Value.antenna2);
            A2 = d.Value;
            d.DeserializeFrom(inst.Value.antenna3);
            A3 = d.Value;
            d.DeserializeFrom(inst.Value.antenna4);
            A4 = d.Value;
            d.DeserializeFrom(inst.Value.antenna5);
            A5 = d.Value;

            // Any non-None state collapses to Yellow. For example, RefChan None and CompChan Red
            // give Yellow.
            var refChanError = (RefChan != RdfAlarmStateEnum.None) || (CompChan != RdfAlarmStateEnum.None);
            RdfUkError = refChanError ? RdfAlarmStateEnum.Yellow : RdfAlarmStateEnum.None;

            HasAntenError = (A1 != RdfAlarmStateEnum.None) || (A2 != RdfAlarmStateEnum.None) ||
                            (A3 != RdfAlarmStateEnum.None) || (A4 != RdfAlarmStateEnum.None)
                            || (A5 != RdfAlarmStateEnum.None);

            // This is true when either channel or any of A1 to A5 is non-None.
            HasErrors = refChanError || HasAntenError;

            // The explicit cast throws InvalidCastException if the item is not an EnumInstance.
            var solution = (EnumInstance)inst.getItem("solution");
            SolutionString = solution.EnumItem.Title;
        }
    }
}

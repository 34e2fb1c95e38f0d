/*
 * Turns a decoded self-control report into flat alarm properties and summary flags.
 * DeserializeFrom reads the antenna count, the readiness marker and each channel, device and
 * antenna alarm state from the instance's dynamic Value. It then derives HasAntenError and
 * HasErrors from those states and takes the solution title last. One RdfAlarmState reader is
 * reused for every alarm field.
 */
using Tormeno.Net;
using Tormeno.Net.Desc;
using ElbeBex.Rdf;
using ElbeBex.UrbNet;

namespace ElbeBex.Rdf
{
    public class RdfSelfControlDataV4 : IUrbDeserializable, IRdfSelfControlData
    {
        public RdfAlarmStateEnum RefChan { get; set; }
        public RdfAlarmStateEnum CompChan { get; set; }
        public RdfAlarmStateEnum RdfUkError { get; set; }
        public RdfAlarmStateEnum Antenns { get; set; }
        public AntennTypeEnum AntennType { get; set; }
        public RdfAlarmStateEnum A1 { get; set; }
        public RdfAlarmStateEnum A2 { get; set; }
        public RdfAlarmStateEnum A3 { get; set; }
        public RdfAlarmStateEnum A4 { get; set; }
        public RdfAlarmStateEnum A5 { get; set; }
        public RdfAlarmStateEnum A6 { get; set; }
        public RdfAlarmStateEnum A7 { get; set; }
        public RdfAlarmStateEnum A8 { get; set; }
        public RdfAlarmStateEnum A9 { get; set; }

        public string SolutionString { get; set; }
        public bool HasErrors { get; set; }
        public bool HasAntenError { get; set; }
        public bool IsSelfControlResultReady { get; set; }

        public void DeserializeFrom(Instance inst)
        {
            AntennType =
                CountAntHelper.DeserializeFrom(inst.Value.antennCount);
            // Readiness is true only when the field equals "escrReady" exactly; any other value,
            // including null, yields false.
            IsSelfControlResultReady = (string) inst.Value.selfControlResult == "escrReady";

            // The reader's Value is copied into a property right after each call, before the same
            // object is reused for the next field.
            var alarmState = new RdfAlarmState();
            alarmState.DeserializeFrom(inst.Value.refChan);
            RefChan = alarmState.Value;
            alarmState.DeserializeFrom(inst.Value.compChan);
            CompChan = alarmState.Value;

            // Antenns is stored but does not feed either error flag below.
            alarmState.DeserializeFrom(inst.Value.antenns);
            Antenns = alarmState.Value;

            alarmState.DeserializeFrom(inst.Value.antenna1);
            A1 = alarmState.Value;

            alarmState.DeserializeFrom(inst.Value.antenna2);
            A2 = alarmState.Value;

            alarmState.DeserializeFrom(inst.Value.antenna3);
            A3 = alarmState.Value;

            alarmState.DeserializeFrom(inst.Value.antenna4);
            A4 = alarmState.Value;

            alarmState.DeserializeFrom(inst.Value.antenna5);
            A5 = alarmState.Value;

            alarmState.DeserializeFrom(inst.Value.antenna6);
            A6 = alarmState.Value;

            alarmState.DeserializeFrom(inst.Value.antenna7);
            A7 = alarmState.Value;

            alarmState.DeserializeFrom(inst.Value.antenna8);
            A8 = alarmState.Value;

            alarmState.DeserializeFrom(inst.Value.antenna9);
            A9 = alarmState.Value;

            // The deviceState field fills RdfUkError.
            alarmState.DeserializeFrom(inst.Value.deviceState);
            RdfUkError = alarmState.Value;


            // Any one of these three states being non-ok makes this true; for example, CompChan
            // alone not ok is enough.
            var result = RefChan != RdfAlarmStateEnum.ok || CompChan != RdfAlarmStateEnum.ok ||
                         RdfUkError != RdfAlarmStateEnum.ok;

            // All nine antenna slots are checked whatever AntennType says.
            HasAntenError = A1 != RdfAlarmStateEnum.ok ||
                            A2 != RdfAlarmStateEnum.ok ||
                            A3 != RdfAlarmStateEnum.ok ||
                            A4 != RdfAlarmStateEnum.ok ||
                            A5 != RdfAlarmStateEnum.ok ||
                            A6 != RdfAlarmStateEnum.ok ||
                            A7 != RdfAlarmStateEnum.ok ||
                            A8 != RdfAlarmStateEnum.ok ||
                            A9 != RdfAlarmStateEnum.ok;

            // HasErrors is true when either the channel or device check or the antenna check
            // failed.
            HasErrors = result || HasAntenError;

            // The cast goes through object, so a solution item that is not an EnumInstance throws
            // InvalidCastException.
            var superSolution = (EnumInstance) (object) inst.getItem("solution");
            SolutionString = superSolution.EnumItem.Title;
        }
    }
}

/*
 * Read-only self-control result: the antenna type, numbered alarm states A1 to A9, further named
 * alarm states, two summary error flags and a solution string.
 */
namespace ElbeBex.Rdf
{
    public interface IRdfSelfControlData
    {
        AntennTypeEnum AntennType { get; }
        /// <summary>
        /// Any alarm here can also be None, which has value 3, above Error, so comparing alarm
        /// values numerically ranks None highest.
        /// </summary>
        RdfAlarmStateEnum A1 { get; }
        RdfAlarmStateEnum A2 { get; }
        RdfAlarmStateEnum A3 { get; }
        RdfAlarmStateEnum A4 { get; }
        RdfAlarmStateEnum A5 { get; }
        RdfAlarmStateEnum A6 { get; }
        RdfAlarmStateEnum A7 { get; }
        RdfAlarmStateEnum A8 { get; }
        RdfAlarmStateEnum A9 { get; }
        RdfAlarmStateEnum Antenns { get; }
        RdfAlarmStateEnum CompChan { get; }
        RdfAlarmStateEnum RdfUkError { get; }
        bool HasAntenError { get; }
        bool HasErrors { get; }
        /// <summary>
        /// Результат самоконтроля получен (хотя бы один раз)
        /// </summary>
        bool IsSelfControlResultReady { get; }
        RdfAlarmStateEnum RefChan { get; }
        string SolutionString { get; }
    }
}

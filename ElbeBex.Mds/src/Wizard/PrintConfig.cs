/*
 * Holds the values for a test report, such as the operator, device identifiers, start and stop
 * times, the overall result and two script lists, with a tag string beside each value to name it.
 * The tags are public fields with defaults, not constants, so each instance can change them.
 */
namespace ElbeBex.Mds.Wizard
{
    using System.Collections.Generic;

    public class PrintConfig
    {
        public string UserNameTag = "operator";

        public string SystemIdlTag = "systemID";

        public string AscdIdlTag = "ascdID";

        public string OscilloscopeModelTag = "oscModel";

        public string OscilloscopeIdTag = "oscID";

        public string GeneratorIdlTag = "genID";

        public string RruSNTag = "serial";

        public string TimeStartTag = "start_date_time";

        public string TimeStopTag = "stop_date_time";

        public string ElapsedTimeTag = "elapsed_time";

        public string CommonResultTag = "result";

        /// <summary>
        /// Tags for the two lists: "isSelected" goes with SelectedScripts and "isFinished" goes
        /// with ElapsedTimes.
        /// </summary>
        public string SelectedScriptsTag = "isSelected";

        public string ElapsedTimesTag = "isFinished";

        public string UserName { get; set; }

        public string SystemId { get; set; }

        public string AscdId { get; set; }

        public string OscilloscopeModel { get; set; }

        public string OscilloscopeId { get; set; }

        public string GeneratorId { get; set; }

        public string RruSN { get; set; }

        public string TimeStart { get; set; }

        public string TimeStop { get; set; }

        public string ElapsedTime { get; set; }

        public ScriptResult CommonResult { get; set; }

        public IEnumerable<string> SelectedScripts { get; set; }

        public IEnumerable<string> ElapsedTimes { get; set; }
    }
}

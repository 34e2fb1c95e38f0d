/*
 * Base for limit grid cells that turn each committed limit edit into a tracer record. Each record
 * holds the user name, device path, a field label built from DisplayName and old and new text. A
 * field is traced only when its shown text differs, so edits that round to the same text leave no
 * record.
 */
using System.Diagnostics.Tracing;
using CommonKit;
using ElbeBex.RcuV2.Annotations;
using Net.Services.Trace;
using ElbeBex.Core;

namespace ElbeBex.RcuV2
{
    public abstract class LimitGridCellWithTrace<TRtt, TCfg> : LimitGridCell<TRtt, TCfg>
    {
        private readonly TormenoTracer _tracer;
        private readonly string _devicePath;
        private readonly IAuthService _auth;

        protected LimitGridCellWithTrace([NotNull] TormenoTracer tracer, string devicePath, IAuthService auth)
        {
            if (tracer == null)
                throw new System.ArgumentNullException(nameof(tracer));
            _tracer = tracer;
            _devicePath = devicePath;
            _auth = auth;
        }

        /// <summary>
        /// Traces the min, max and average limits, then the warning value, then the control flag,
        /// each judged on its own.
        /// </summary>
        protected override void LogEditSuccess(Change<double?> minChange, Change<double?> maxChange, Change<double?> avgChange, Change<double> warnChange, Change<bool> controlChange)
        {
            LogLimitChange(minChange, RS.LimitGridCellWithTrace_LogEditSuccess_minChange);
            LogLimitChange(maxChange, RS.LimitGridCellWithTrace_LogEditSuccess_maxChange);
            LogLimitChange(avgChange, RS.LimitGridCellWithTrace_LogEditSuccess_avgChange);
            LogWarnChange(warnChange, RS.LimitGridCellWithTrace_LogEditSuccess_warnChange);
            LogControlChange(controlChange, RS.LimitGridCellWithTrace_LogEditSuccess_controlChange);

        }

        private void LogLimitChange(Change<double?> change, string displayName)
        {
            // A limit is traced only when both old and new values exist, so adding or clearing a
            // limit leaves no record.
            if (change.NewValue.HasValue)
            {
                if (change.OldValue.HasValue)
                {
                    var oldValue = change.OldValue.Value.ToString(FormatString);
                    var newValue = change.NewValue.Value.ToString(FormatString);
                    // Compared as formatted text, so changes below the precision of FormatString
                    // are not traced; with F2, a change from 1.001 to 1.004 reads 1.00 both times.
                    if (oldValue != newValue)
                    {
                        // Limit labels are joined to DisplayName with a comma, while warning and
                        // control labels use a dot.
                        _tracer.RCUv2ConfigChanged(_auth.GetUserName(), _devicePath, (DisplayName + ", " + displayName), oldValue, newValue);
                    }
                }
            }
        }

        private void LogWarnChange(Change<double> change, string displayName)
        {
            // F0 rounds to whole numbers, so a change from 2.4 to 2.0 gives 2 both times and is
            // not traced.
            var oldValue = change.OldValue.ToString("F0");
            var newValue = change.NewValue.ToString("F0");
            if (oldValue != newValue)
            {
                _tracer.RCUv2ConfigChanged(_auth.GetUserName(), _devicePath, (DisplayName + "." + displayName), oldValue, newValue);
            }
        }

        private void LogControlChange(Change<bool> change, string displayName)
        {
            var oldValue = change.OldValue ? RS.LimitGridCellWithTrace_LogControlChange_Enabled : RS.LimitGridCellWithTrace_LogControlChange_Disabled;
            var newValue = change.NewValue ? RS.LimitGridCellWithTrace_LogControlChange_Enabled : RS.LimitGridCellWithTrace_LogControlChange_Disabled;
            // Compared as booleans; the texts are only the resource labels for enabled and
            // disabled.
            if (change.OldValue != change.NewValue)
            {
                _tracer.RCUv2ConfigChanged(_auth.GetUserName(), _devicePath, (DisplayName + "." + displayName), oldValue, newValue);
            }
        }
    }
}

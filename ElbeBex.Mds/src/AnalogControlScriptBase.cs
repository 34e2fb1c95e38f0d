/*
 * Runs the shared start of analog control scripts: dependency scripts fill one fresh
 * OutputParameters, the run stops with an error if neither readiness flag is set, and otherwise
 * default settings are applied.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommonKit;
using Tormeno.Net.Desc;
using ElbeBex.Mds.Drivers;

namespace ElbeBex.Mds
{
    /// <summary>
    /// Базовый класс для наследуемых классов БРП и аналоговой ИРК для ложной несущей
    /// </summary>
    public abstract class AnalogControlScriptBase : ScriptBase
    {
        protected AnalogControlScriptBase(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber = int.MinValue,
            IEnumerable<IScript> myDependencies = null, bool needGenerator = false, bool needOscilloscope = false)
            : base(service, lib, sequenceNumber, myDependencies, needGenerator, needOscilloscope)
        {
        }

        protected override async Task StartScript(ProgressCallback progress)
        {
            // A new object on each run, so no value from an earlier run is kept.
            Param = new OutputParameters();

            // The as-cast gives null for dependencies that don't implement
            // IUpdatable<OutputParameters>; IgnoreNulls passes over those.
            foreach (var script in Dependencies
                .Select(a => a as IUpdatable<OutputParameters>)
                .IgnoreNulls())
            {
                script.WriteChanges(Param);
            }

            // Either flag alone lets the run go on; only when both are false does it end as Error,
            // before any default settings are sent.
            if (!Param.IsRruSsmOk && !Param.IsRruDiscreteOk)
            {
                progress("Невозможно перевести БРП в режим 'Контроль'");
                Result = ScriptResult.Error;
                return;
            }

            progress($"Запуск скрипта: {Name}");
            await SetDefaultSettings(Param);
        }
    }
}

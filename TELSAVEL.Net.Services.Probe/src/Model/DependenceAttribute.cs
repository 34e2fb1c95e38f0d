/*
 * Keeps the arguments of a PROBE.Depend attribute as raw name/value pairs, in their given order,
 * and passes them to the probe's dependency list when applied.
 */
using Tormeno.Net;
using Tormeno.Net.Desc;
using Tormeno.UDDB;
using System;
using System.Collections.Generic;

namespace TELSAVEL.Net.Services.Probe.Model
{
    /// <summary>
    /// [Depend(dependence_name = 'x', collection_property = 'max_samples', probe_property = 'timeout')]
    /// </summary>
    public class DependenceAttribute : ProbeAttribute
    {
        public DependenceAttribute() : base(cName) { }
        public const string cName = "Depend";


        List<KeyValuePair<string, string>> args = new List<KeyValuePair<string, string>>();

        public override void load(Tormeno.UDDB.Attribute en, EnumTypeItem item, iInterface ifc)
        {
            // Clearing first stops repeated loads from piling up pairs. A Depend with no arguments
            // throws, and other pairs are stored without checks.
            args.Clear();
            if (en.ArgsCount == 0) throw new ProbeException(en, item, "Найден атрибут Depend без аргументов.");
            for(int i=0; i<en.ArgsCount; i++)
            {
                KeyValuePair<string, string> pv = en.getArg(i);
                args.Add(pv);
            }
        }

        public override void apply(Probe probe, iInterface ifc)
        {
            probe.addDependencies(args);
        }
    }
}

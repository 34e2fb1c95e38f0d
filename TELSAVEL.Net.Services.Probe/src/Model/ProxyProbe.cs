/*
 * A probe of type Proxy whose load reads nothing from the stream and returns no arguments, only a
 * DataSource bound to this probe and vid.
 */
using System;
using Tormeno.Net.Desc;
using Tormeno.Net.Libs;
using Tuple = Tormeno.Net.Desc.Tuple;

namespace TELSAVEL.Net.Services.Probe.Model
{
	public class ProxyProbe : Probe
	{
		public ProxyProbe(Int32 id, string name) : base(id, name, eProbeType.Proxy) {}

        public override iDataSource load(SerialStream st, out Tuple args, Int32 vid)
        {
            args = null;
            return new DataSource(this, vid); 
        }
	}
}

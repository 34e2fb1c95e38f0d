/*
 * Declares a property that installs into a PropertyManager, reports validity and takes dependency
 * updates. It raises onChanged with updated and enabled flags.
 */
using System.Collections.Generic;
using Tormeno.Net.Desc;
using Tormeno.Net.Pkt;

namespace Tormeno.Net.Gears
{
	public delegate void PropertyChangedEvent(iProperty sender, bool updated, bool enabled);

	public interface iProperty : iSyncObject
	{
		string Name { get; }
		IEnumerable<string> install(PropertyManager mgr);
		bool Valid { get; }
		void dependencUpdated(iProperty updated);
		event PropertyChangedEvent onChanged;
	}
}

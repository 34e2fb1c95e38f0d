/*
 * A tracer holds subject, user, object and namespace union values. trace takes an action, and its
 * overload also takes an object for that call.
 */
using System;

namespace Tormeno.Net.Service.Trace
{
	public interface iTracer : IDisposable
	{
		PublisherService Service { get; }

		iUnionValue<eSubjectOption> Subject { get; set; }
		iUnionValue<eUserStatus> User { get; set; }
		iUnionValue<eObjectOption> Object { get; set; }
		iUnionValue<eNamespaceOption> Namespace { get; set; }

		void trace(iUnionValue<eActionOption> action);
		void trace(iUnionValue<eActionOption> action, iUnionValue<eObjectOption> _object);
	}
}

/*
 * Callback set passed to iInfrastructure.observe: group and complex return a bool, device returns
 * nothing, and close is a separate call.
 */
using Tormeno.Net.Driver.CPX;
using Tormeno.Net.Driver.NODE;

namespace Tormeno.Net.Service.Infra
{
	public interface iInfraObserver
	{
		bool group(InfraNode node);

		bool complex(Instance node);
		void device(Instance node);

		void close();
	}
}

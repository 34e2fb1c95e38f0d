/*
 * Supplies four read-only display strings: Kit1, Kit2, KitC and Unit.
 */
namespace Tormeno.Net.Service.Infra
{
	public interface iInfraLocaliseService
	{
		string Kit1 { get; }
		string Kit2 { get; }
		string KitC { get; }
		string Unit { get; }
	}
}

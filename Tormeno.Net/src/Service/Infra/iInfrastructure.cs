/*
 * Defines the infrastructure registry and its instances. Instances are looked up by URL or by
 * network path, and resolveAddress reports through a bool whether a URL resolves. refresh takes an
 * optional completer, while rebuild takes none. Changes surface through onEvent for single
 * instances and onUpdated for the whole infrastructure, and the alias, blacklist, layout and rest
 * lists are exposed as properties.
 */
using Tormeno.Net.Driver.CPX;
using Tormeno.Net.Driver.Infra;
using Tormeno.Net.Driver.NODE;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Gears;
using System;

namespace Tormeno.Net.Service.Infra
{
	public interface iInstance : iDevice, iRemoteDevice
	{
		iVirtualNet Net { get; }

		iLinkState Status { get; }
		URL createURL();

		NodeSynopsis Synopsis { get; }
		iComplex Complex { get; }

		InstanceCard InstanceCard { get; }

		long ObjectUID { get; }
	}
	public interface iInfrastructure
	{
		iInstance getInstance(URL url);
		iInstance getInstance(NetPath vpath);

		iInfraLocaliseService LocaliseService { get; set; }

		void observe(iInfraObserver obs);

		bool resolveAddress(URL url);

		event InfraEvent onEvent;
		event Action<Infrastructure> onUpdated;

		void refresh(TopologyRefreshCompleter onComplete = null);
		void rebuild();

		AliasList Aliases { get; }
		Blacklist Blacklist { get; }
		Infra Infra { get; }
		Layout Layout { get; }
		Group Restlist { get; }

	}
	public interface iComplex
	{
		bool isComplex { get; }
		Units UnitsPattern { get; }
	}
}

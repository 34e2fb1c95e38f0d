/*
 * Defines how a controller attaches remote devices to an infrastructure group. install hands the
 * controller its host group, which can create device or group nodes at a path. test answers yes or
 * no for a remote device, add takes one and returns its name, title and text through out
 * parameters, and remove drops it.
 */
using Tormeno.Net.Driver.CPX;
using Tormeno.Net.Driver.Infra;
using Tormeno.Net.Driver.NODE;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Gears;
using Tormeno.Net.Libs;
using System;
using System.IO;

namespace Tormeno.Net.Service.Infra
{
	public interface iControlledNode : IDisposable
	{
		string Name { get; set; }
		string Title { get; set; }
		string Text { get; set; }

		string Path { get; set; }

		iInfraController Controller { get; }

	}
	public interface iInfraController : IDisposable
	{
		void install(iInfraGroup host);
		bool test(iRemoteDevice dev);
		void add(iRemoteDevice dev, out string name, out string title, out string text);
		void remove(iRemoteDevice dev);
	}
	public interface iInfraGroup
	{
		iControlledNode installDevice(string path, iInfraController ctrl);
		iControlledNode installGroup(string path, iInfraController ctrl);
		iControlledNode getController(string path);
	}
}

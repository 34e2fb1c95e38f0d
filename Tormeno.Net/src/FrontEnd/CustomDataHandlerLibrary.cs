using System;
using System.Collections.Generic;
using Tormeno.Net.Pkt;

namespace Tormeno.Net.FrontEnd
{
	/// <summary>
	/// Registry of custom frame-payload decoders by (command, interface id, element id). The
	/// shared Instance holds the EVENT interface's decoders.
	/// </summary>
	public class CustomDataHandlerLibrary
	{
		private static readonly Lazy<CustomDataHandlerLibrary> instance = new Lazy<CustomDataHandlerLibrary>(() => {
			var lib = new CustomDataHandlerLibrary();
			Driver.EVENT.CustomEVENTEventDataHandler.registerHandler(lib);
			Driver.EVENT.CustomEVENTEchoEventDataHandler.registerHandler(lib);
			return lib;
		});

		public static CustomDataHandlerLibrary Instance { get { return instance.Value; } }

		private readonly Dictionary<long, Func<iCustomUrbDataHandler>> factories = new Dictionary<long, Func<iCustomUrbDataHandler>>();

		private static long key(eURBCommand cmd, int interface_id, int element_id)
		{
			return ((long)cmd << 32) | ((long)(interface_id & 0xFFFF) << 16) | (long)(element_id & 0xFFFF);
		}

		/// <summary>
		/// A later registration for the same element replaces the earlier one.
		/// </summary>
		public void register(eURBCommand cmd, int interface_id, int element_id, Func<iCustomUrbDataHandler> factory)
		{
			lock (factories)
				factories[key(cmd, interface_id, element_id)] = factory;
		}

		/// <summary>
		/// A new handler from the registered factory, or null when none is registered.
		/// </summary>
		public iCustomUrbDataHandler getDataHandler(eURBCommand cmd, int interface_id, int element_id)
		{
			Func<iCustomUrbDataHandler> f;
			lock (factories)
				if (!factories.TryGetValue(key(cmd, interface_id, element_id), out f)) return null;
			return f();
		}
	}
}

/*
 * Decodes the arguments of an Event frame for element 2 of the Event interface. It reads the event
 * type from the header, asks the factory for a matching tuple, then loads that tuple from the
 * frame data.
 */
using Tormeno.Net.Desc;
using Tormeno.Net.Pkt;
using Tormeno.Net.Libs;
using Tormeno.Net.FrontEnd;
using System;

namespace Tormeno.Net.Driver.EVENT
{
	public class CustomEVENTEchoEventDataHandler : iCustomUrbDataHandler
	{
		public const int ElementID = 2;

		public static void registerHandler(CustomDataHandlerLibrary lib)
		{
			lib.register(eURBCommand.Event, WellKnownStuff.getInterfaceID(WellKnownInterface.Event), ElementID, () => { return new CustomEVENTEchoEventDataHandler();  });
		}


		#region CTOR

		public CustomEVENTEchoEventDataHandler()
		{
		} 

		#endregion

		#region iCustomUrbDataHandler Members
		public eURBResultCode loadArgs(OuroborosFrame urb, iDataFactory factory, out Instance args)
		{
			args = null;
			var buf = urb.Data;
			var pos = 0;
			int type;

			// A uint, a byte and a uint come before the ushort type; a buffer too short for them
			// throws and returns ArgsError.
			try { buf.ReadPosition = 0; buf.pop_uint(); buf.pop_byte(); buf.pop_uint(); type = buf.pop_ushort(); }
			catch (Exception) { return eURBResultCode.ArgsError; }

			Desc.Tuple tmp;
			if (!factory.instantiateEventArgs(type, urb.ElementID, out tmp))
				return eURBResultCode.UnknownDeviceID;

			// Rewinds to the start, so the tuple also reads the header fields skipped above.
			try { buf.ReadPosition = pos; tmp.load(buf); args = tmp; }
			catch (Exception) { return eURBResultCode.ArgsError; }

			return eURBResultCode.Ok;
		} 
		#endregion
	}
}

/*
 * Decodes the arguments of an Event frame for element 1 of the Event interface. It picks the tuple
 * by the event type in the header and loads it from the frame data; here only one uint comes
 * before the type.
 */
using System;
using Tormeno.Net.Desc;
using Tormeno.Net.Pkt;
using Tormeno.Net.Libs;
using Tormeno.Net.FrontEnd;

namespace Tormeno.Net.Driver.EVENT
{
	public class CustomEVENTEventDataHandler : iCustomUrbDataHandler
	{
		public const int ElementID = 1;

		public static void registerHandler(CustomDataHandlerLibrary lib)
		{
			lib.register(eURBCommand.Event, WellKnownStuff.getInterfaceID(WellKnownInterface.Event), ElementID, () => { return new CustomEVENTEventDataHandler(); });
		}


		#region CTOR

		public CustomEVENTEventDataHandler()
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

			// A buffer too short for the uint and the ushort ends here with ArgsError.
			try { buf.ReadPosition = 0; buf.pop_uint(); type = buf.pop_ushort(); }
			catch (Exception) { return eURBResultCode.ArgsError; }

			Desc.Tuple tmp;
			if (!factory.instantiateEventArgs(type, urb.ElementID, out tmp))
				return eURBResultCode.UnknownDeviceID;

			// Reads from offset 0, so the tuple's layout includes the header just skipped.
			try { buf.ReadPosition = pos; tmp.load(buf); args = tmp; }
			catch (Exception) { return eURBResultCode.ArgsError; }

			return eURBResultCode.Ok;
		} 
		#endregion
	}
}

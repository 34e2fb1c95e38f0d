/*
 * Declares packet command, transport direction and broadcast target enums.
 */
using System;

namespace Tormeno.Net.Pkt
{
	public enum eURBCommand
	{
		Get,
		Set,
		Call,
		Event
	}

	public enum eTransportCommand
	{
		Confirmation,
		Broadcast,
		Mail,
		Echo
	}

	public enum eTransportDirection
	{
		Forward,
		Backward
	}

	/// <summary>
	/// Nothing is 0, so (x &amp; Nothing) != 0 is never true; targets combine, e.g. Node | Global =
	/// 9.
	/// </summary>
	[Flags]
	public enum eBroadcastTarget
	{
		Nothing = 0,
		Node = 1,
		Point = 2,
		Dumb = 4,
		Global = 8
	}

}

/*
 * Declares a tree of loggers. Each node has a name, a parent and a type filter, and can create
 * child loggers. bubbling takes the source node along with sender, type and text.
 */
using System;

namespace Tormeno.Net.Log
{
	public interface iLogNode
	{
		String     Name  { get; set; }
		iLogNode Parent  { get; set; }
		eLogType  Filter { get; set; }

		iLogNode createLogger(string name);
		void write(Object sender, eLogType type, String text);
		void bubbling(iLogNode source, Object sender, eLogType type, String text);
	}

	public interface iLogger
	{
		iLogNode Logger { get; }
	}
}

/*
 * Declares a streaming JSON writer. Named scalar values are pushed one call at a time, and objects
 * and arrays are bracketed by open and close calls.
 */
using System;

namespace Tormeno.Net.Libs.JSON
{
	public interface iJsonWriter
	{
		void pushInteger(string name, Int64 v);
		void pushReal(string name, Double v);
		void pushString(string name, String v);
		void pushBool(string name, Boolean v);
		void pushNull(string name);
		void openObject(string name);
		void closeObject();
		void openArray(string name);
		void closeArray();
	}
}

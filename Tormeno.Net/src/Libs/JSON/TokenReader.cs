/*
 * Declares JSON parse and stringify contracts, plus a token source that can take a popped token
 * back through rollback.
 */
using System;

namespace Tormeno.Net.Libs.JSON
{
	public interface iJsonable
	{
		void parse(iJsonReader src, String object_name, String array_name);
	}

	public interface iJsongify
	{
		void stringify(iJsonWriter dst);
	}

	public interface iTokenReader
	{
		Token popToken();
		void rollback(Token t);
	}
}

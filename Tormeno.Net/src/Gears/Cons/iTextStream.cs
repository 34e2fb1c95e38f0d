/*
 * Declares a line-based text stream with one read and one write.
 */
using System;
using Tormeno.Net.Desc;
using Tormeno.Net.Gears;
using Tormeno.Net.Libs;

namespace Tormeno.Net.Gears.Cons
{
	public interface iTextStream
	{
		String readLine();
		void writeLine(String line);
	}
}

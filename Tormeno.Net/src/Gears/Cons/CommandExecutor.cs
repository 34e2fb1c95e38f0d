/*
 * Declares the console command callbacks: an executor gets the command, its args, a result
 * instance and a completer reporting code, result and message.
 */
using System;
using Tormeno.Net.Desc;
using Tormeno.Net.Gears;
using Tormeno.Net.Libs;
using Tuple = Tormeno.Net.Desc.Tuple;

namespace Tormeno.Net.Gears.Cons
{
	public delegate void CommandCompleter(Int32 code, Instance result, String message);
	public delegate bool CommandExecutor(Command cmd, Tuple args, Instance result, CommandCompleter onComplete);
}

/*
 * Builds a help command for an Interpreter that prints through writeLine; the caller still has to
 * register it with registerCommand.
 */
using Tormeno.Net.Desc;
using System;
using UDDB = Tormeno.UDDB;
using Tuple = Tormeno.Net.Desc.Tuple;

namespace Tormeno.Net.Gears.Cons {
	public static class InterpreterLibrary {
		public static Command HelpCommand(Interpreter host, Action<string> writeLine) {
			{
				var regcom = new Command("help", null, "Хелп");
				regcom.addArg("commandName", Types.String, string.Empty, "Команда");
				regcom.addArg("argName", Types.String, string.Empty, "Имя аргумента, либо 'ret'");

				// Both arguments default to empty, so plain help lists every command briefly, one
				// name gives full help, and a second name selects an argument or ret.
				regcom.Executor = (Command cmd, Tuple args, Instance result, CommandCompleter onComplete) => {
					string commandName = args.getItem(0).Value;
					string argName = args.getItem(1).Value;
					host.help(commandName, argName, writeLine);
					onComplete(0, result, null);
					return true;
				};

				return regcom;
			}
		}
	}
}

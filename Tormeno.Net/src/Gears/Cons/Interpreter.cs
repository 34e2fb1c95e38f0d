/*
 * Parses one console line of the form name(arg, name: value) against the registered Commands,
 * builds a Tuple of typed Instances and calls the command's Executor. execute reports syntax and
 * lookup failures as eInterpreterResultCode values and keeps the last caught exception in
 * LastExecutionException. It returns AsyncResult when the Executor will finish later through the
 * CommandCompleter. A line whose name can't be read is passed whole to Parent.
 */
using Tormeno.Net.Desc;
using System;
using System.Collections.Generic;
using System.Linq;
using Tormeno.UDDB.Libs;
using Tuple = Tormeno.Net.Desc.Tuple;

namespace Tormeno.Net.Gears.Cons {
	/// <summary>
	/// Скрипт-интерпретатор. Принимает строки, разбирает их на составляющие и выполняет.
	/// </summary>
	public class Interpreter {
		private Dictionary<string, Command> cmd_list;

		public Interpreter Parent { get; set; }
		public Exception LastExecutionException { get; set; }

		public Interpreter(Interpreter parent = null) {
			this.Parent = parent;
			this.cmd_list = new Dictionary<string, Command>();
		}

		public Command registerCommand(Command cmd) {
			// Dictionary.Add throws on a name that is already registered, so each command name can
			// be registered only once.
			this.cmd_list.Add(cmd.Name, cmd);
			return cmd;
		}

		public void help(string cmdName, string argName, Action<string> writeLine) {
			if (string.IsNullOrEmpty(cmdName)) {
				foreach (Command cmd1 in cmd_list.Values) {
					cmd1.help(false, null, writeLine);
				}
			}
			else {
				Command cmd;
				if (!this.cmd_list.TryGetValue(cmdName, out cmd)) {
					writeLine("Unknown command name:" + cmdName);
				}
				else {
					cmd.help(true, argName, writeLine);
				}
			}
		}

		public eInterpreterResultCode execute(string line, CommandCompleter cc) {
			this.LastExecutionException = null;

			// Lines starting with ';' are comments and succeed without running anything.
			if ( line.StartsWith(";")) { return eInterpreterResultCode.Ok; }

			StringStream st = new StringStream(line, null);

			string command_name;
			if (st.try_pop_FullName(out command_name) == false) {
				// Only an unreadable name falls back to Parent; a readable but unregistered name
				// returns UnknownCommand without asking Parent.
				if (this.Parent != null) {
					return this.Parent.execute(line, cc);
				}
				return eInterpreterResultCode.BadCommandName;
			}

			Command command;
			if (this.cmd_list.TryGetValue(command_name, out command) == false) {
				return eInterpreterResultCode.UnknownCommand;
			}

			if (command.Executor == null) {
				return eInterpreterResultCode.UselessCommand;
			}

			st.skip_char('(');

			Tuple args = null;
			if (command.Args == null || command.Args.Count == 0) {
				st.skip_char(')');
				if (st.isLineEnd() == false) {
					return eInterpreterResultCode.RedudantArgs;
				}
			}
			else {
				args = new Tuple();
				eInterpreterResultCode result = this.parseArgs(st, command, args);
				// Any nonzero code counts as failure, so success here relies on Ok being the zero
				// value that parseArgs returns.
				if (result != 0) {
					return result;
				}
			}

			Instance ret_instance = null;
			if (command.RetType != null && command.RetType.MetaType != eMetaType.Void) {
				ret_instance = command.RetType.instantiate();
			}

			bool complete = true;
			try {
				complete = command.Executor(command, args, ret_instance, cc);
			}
			catch (Exception exc) {
				this.LastExecutionException = exc;
				// An Executor exception is reported through cc with code -1; complete stays true,
				// so execute still returns Ok.
				cc(-1, null, command.ToString() + " exception: " + exc.ToString());
			}

			return complete ? eInterpreterResultCode.Ok : eInterpreterResultCode.AsyncResult;
		}

		private eInterpreterResultCode parseArgs(StringStream st, Command cmd, Tuple dest) {
			// order turns false after the first named argument; idx walks cmd.Args for positional
			// values in declaration order.
			bool order = true;
			int idx = 0;

			while (true) {
				Argument arg;
				if (st.test_token(StringStream.Token.Token, StringStream.Token.Colon)) {
					order = false;
					string name;
					st.pop_token(out name);
					st.skip_char(':');
					arg = this.getArg(cmd.Args, name);
					if (arg == null) {
						return eInterpreterResultCode.UnknownArgName;
					}
				}
				else if (idx < cmd.Args.Count){
					if (order == false) {
						return eInterpreterResultCode.NamedArgInitError;
					}
					arg = cmd.Args[idx++];
				}
				else {
					break;
				}

				{
					string text;
					// Peeks by popping and rolling back: when no token is left, the loop ends and
					// the missing arguments are filled from defaults below.
					if (st.pop_token(out text) == StringStream.Token.Empty) {
						break;
					}
					st.rollback_pop();
				}

				Instance item = arg.Type.instantiate();
				try {
					item.load(st);
				}
				catch (Exception exc) {
					this.LastExecutionException = exc;
					return eInterpreterResultCode.ArgInitError;
				}

				item.Name = arg.Name;
				item.Title = arg.Type.Title;
				item.Text = arg.Type.Text;
				dest.add(item);
				st.skip_char(',');
			}

			st.skip_char(')');

			// Fills every argument that was not supplied from its Default text; only a null
			// Default makes an argument required, so string.Empty still counts as a default.
			foreach (var def_arg in cmd.Args) {
				Instance item = dest.getItem(def_arg.Name);
				if (item != null) {
					continue;
				}
				if (def_arg.Default == null) {
					return eInterpreterResultCode.ArgInitMissing;
				}
				item = def_arg.Type.instantiate();
				try {
					item.parse(def_arg.Default);
				}
				catch (Exception exc) {
					this.LastExecutionException = exc;
					return eInterpreterResultCode.ArgInitError;
				}
				item.Name = def_arg.Name;
				item.Title = def_arg.Type.Title;
				item.Text = def_arg.Type.Text;
				dest.add(item);
			}
			return eInterpreterResultCode.Ok;
		}

		private Argument getArg(List<Argument> list, string name) {
			for (int i = 0; i < list.Count; ++i) {
				if (list[i].Name == name) {
					return list[i];
				}
			}
			return null;
		}
	}
}

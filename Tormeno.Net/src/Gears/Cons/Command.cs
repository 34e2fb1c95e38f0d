/*
 * Describes console commands: an Argument holds a name, a type, optional default text and help,
 * and a Command keeps an ordered list of Arguments plus an optional return type and an Executor
 * delegate. Commands are built by chaining addArg. The Interpreter later matches parsed values to
 * Args by position or by name and fills missing ones from Default. ToString gives the signature
 * that help output shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Tormeno.Net.Desc;

namespace Tormeno.Net.Gears.Cons {
	public class Argument {
		public Argument(string name, iType type, string def = null, string help = null) {
			this.Name = name;
			this.Type = type;
			this.Help = help;
			this.Default = def;
		}

		public string Help { get; set; }
		public string Name { get; set; }
		public iType Type { get; set; }
		public string Default { get; set; }

		public override string ToString() {
			// Default text is appended only when non-empty, as in "b=5"; an empty default prints
			// like no default, yet the Interpreter still treats it as a default because it is not
			// null.
			return Type.Name + " " + Name + (string.IsNullOrEmpty(Default) ? string.Empty : "=" + Default);
		}
	}

	public class Command {
		public Command(string name, iType ret_type = null, string help = null) {
			this.Name = name;
			this.RetType = ret_type;
			this.Args = new List<Argument>();
			this.Help = help;
		}

		public string Name { get; private set; }
		public List<Argument> Args { get; private set; }
		public iType RetType { get; set; }
		public CommandExecutor Executor { get; set; }
		public string Help { get; set; }

		/// <summary>
		/// Returns this so calls can be chained; duplicate names are not rejected, and getArg then
		/// finds the first one.
		/// </summary>
		public Command addArg(string name, iType t, string def = null, string help = null) {
			this.Args.Add(new Argument(name, t, def, help));
			return this;
		}

		public void help(bool full, string argName, Action<string> writeLine) {
			writeLine(this.ToString() + " - " + this.Help);
			if (!full) { return; }

			if (string.IsNullOrEmpty(argName)) {
				foreach (Argument item in this.Args) {
					writeLine("\t" + item.ToString() + (string.IsNullOrEmpty(item.Help) ? string.Empty : " - " + item.Help) + ";");
				}
			}
            else {
                TypePrinter tp = new TypePrinter(writeLine);
				// An argument actually named ret or return cannot be inspected here, since these
				// words select the result type.
				if (argName == "ret" || argName == "return") {
					writeLine("Result help:");
					if (this.RetType == null) {
						writeLine("void");
					}
					else {
						this.RetType.instantiate().observe(tp);
					}
				}
				else {
					Argument arg1 = this.getArg(argName);
					if (arg1 == null) {
						writeLine("Unknown argument :" + argName);
						return;
					}

					writeLine("Argument '" + arg1.Name + "' help:");
					arg1.Type.instantiate().observe(tp);
				}
			}
		}

		public Argument getArg(string name) {
			return this.Args.FirstOrDefault(a => a.Name == name);
		}

		public override string ToString() {
			StringBuilder sb = new StringBuilder(100);
			sb.Append(this.Name);
			sb.Append('(');

			foreach (var item in this.Args) {
				sb.Append(item.ToString());
				sb.Append(", ");
			}
			if (this.Args.Count != 0) {
				// Drops the trailing ", " after the last argument, so command f with args a and b,
				// b defaulting to 5, and no RetType prints as "f(T a, T b=5):void", where T is
				// each type's Name.
				sb.Length -= 2;
			}

			sb.Append("):");
			sb.Append(this.RetType == null ? "void" : this.RetType.Name);
			return sb.ToString();
		}
	}
}

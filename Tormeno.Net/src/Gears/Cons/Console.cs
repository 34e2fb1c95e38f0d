/*
 * Pumps text commands from a stream into an Interpreter and writes their outcomes back to the same
 * stream. On each tick it reads lines until readLine returns null. Every line runs with one shared
 * completion callback, which prints a nonzero code, the serialized result and any message.
 */
using Tormeno.Net.Desc;
using System;

namespace Tormeno.Net.Gears.Cons {
	/// <summary>
	/// Консоль принимает команды от пользователя, выполняет их и возвращает результат
	/// </summary>
	public class Console : iSyncObject {
		private CommandCompleter callback;
		private Console(Interpreter command = null, iTextStream stream = null) {
			this.Command = command ?? new Interpreter();
			this.Stream = stream;
			this.outstream = new UDDB.Libs.StringStream(2048);
			// Asynchronous commands also call this callback later; outstream is cleared before
			// each save so results don't pile up in the reused buffer.
			this.callback = (code, result, message) => {
				if (this.Stream == null) {
					return;
				}
				if (code != 0) {
					this.Stream.writeLine("#:" + code);
				}
				if (result != null) {
					outstream.clear();
					result.save(this.outstream);
					this.Stream.writeLine(this.outstream.ToString());
				}
				if (!string.IsNullOrEmpty(message)) {
					this.Stream.writeLine(message);
				}
			};
		}

		public Interpreter Command { get; set; }
		public iTextStream Stream { get; set; }
		private UDDB.Libs.StringStream outstream;
		public void tick(int dt) {
			if (this.Stream == null) {
				return;
			}

            string line;
            while ((line = this.Stream.readLine()) != null) {
                eInterpreterResultCode code = this.Command.execute(line, this.callback);
                switch (code) {
                    case eInterpreterResultCode.Ok:
                        break;
                    case eInterpreterResultCode.AsyncResult:
                        // An asynchronous command stops the loop, and the remaining lines are read
                        // on a later tick.
                        return;
                    default:
                        this.Stream.writeLine("Command failed:" + code.ToString());
                        if (this.Command.LastExecutionException != null) {
                            this.Stream.writeLine("\tException:" + this.Command.LastExecutionException.ToString());
                        }
                        break;
                }
            }
		}
	}
}

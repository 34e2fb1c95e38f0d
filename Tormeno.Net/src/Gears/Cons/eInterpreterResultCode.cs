using Tormeno.Net.Desc;
using Tormeno.Net.Gears;
using Tormeno.Net.Libs;

namespace Tormeno.Net.Gears.Cons
{
	public enum eInterpreterResultCode
	{
		/// <summary>
		/// Only Ok and AsyncResult are non-error results; the others name the stage at which
		/// parsing failed.
		/// </summary>
		Ok,                 // Statement evalueted success
		AsyncResult,        // Command does handle the statement
		BadCommandName,     // Malformed command name
		UnknownCommand,     // No match command name
		RedudantArgs,       // Extra token after well-formed statement
		UselessCommand,     // Command can't revert query to itself (related to query processing)
		UnknownArgName,     // No match argument name
		NamedArgInitError,  // Cannot allocate or initialize named argument
		ArgInitError,       // Cannot allocate or initialize positional argument
		ArgInitMissing      // Unable to initialize or missing positional required argument
	}
}

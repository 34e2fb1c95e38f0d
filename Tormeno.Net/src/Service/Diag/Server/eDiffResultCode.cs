/*
 * Declared without an access modifier, so the enum is internal; Ok is zero.
 */
using Tormeno.Net.Desc;

namespace Tormeno.Net.Service.Diag.Server
{
	enum eDiffResultCode
	{
		Ok,
		UnknownCommitID
	}
}

/*
 * Declares a JSON source that reads into an iJsonWriter destination.
 */
namespace Tormeno.Net.Libs.JSON
{
	public interface iJsonReader
	{
		bool read(iJsonWriter dst);
	}
}

/*
 * Looks up a localized string for a key, reporting success as a bool and passing the value out.
 */
namespace Tormeno.Net.Desc
{
    public interface iLocalizationService
    {
        bool localize(string key, out string value);
    }
}

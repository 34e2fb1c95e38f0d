/*
 * Declares Matcher, an internal class with no members.
 */
namespace Tormeno.Net.Data
{
    class Matcher
    {
    }
}

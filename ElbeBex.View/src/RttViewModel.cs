/*
 * Conductor that keeps all its RttStreamViewModel children active at once and adds no members.
 */
using Caliburn.Micro;
using ElbeBex.Core.Common;

namespace ElbeBex.View
{
    public class RttViewModel : Conductor<RttStreamViewModel>.Collection.AllActive
    {
    }
}

/*
 * Enumerates profiles, and adds one from a title and type, returning an IProfile.
 */
using System.Collections.Generic;


namespace ElbeBex.Core.Profiles
{
    public interface IProfileStorage
    {
        IEnumerable<IProfile> Profiles { get; }

        IProfile Add(string title, string type);
    }
}

/*
 * A configuration that also carries profile metadata through its Info property.
 */
using ElbeBex.Core.Config;
using System.ComponentModel.Composition;

namespace ElbeBex.Core.Profiles
{
    public interface IProfile : IConfiguration
    {
        ProfileInfo Info { get; }
    }
}

/*
 * Contract for an attribute that is identified by a read-only prefix and a read-only name.
 */
using System;

namespace Tormeno.Net.Desc.Attribute
{
    public interface iAttribute
    {
        string Prefix { get; }
        string Name { get; }
    }
}

/*
 * Read-only access to elements by count, by enumeration or by index; T is covariant.
 */
using System.Collections.Generic;

namespace Tormeno.Net.Desc
{
    public interface iSet<out T>
    {
        int ElementCount { get; }
        IEnumerable<T> Elements { get; }
        T getElement(int index);
    }
}

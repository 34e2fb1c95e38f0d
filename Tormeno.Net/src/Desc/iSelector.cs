/*
 * Read-only access to items by count, by enumeration or by integer id; T is covariant.
 */
using System.Collections.Generic;

namespace Tormeno.Net.Desc
{
    public interface iSelector<out T>
    {
        int ItemsCount { get; }
        IEnumerable<T> Items { get; }
        T getItem(int id);
    }
}

using System;
using Tormeno.Net.Desc;

namespace TELSAVEL.Net.Services.Probe.Lib
{
    /// <summary>
    /// A cached value and whether it is still within its lifetime.
    /// </summary>
    public interface iCachedValue<T>
    {
        T Value { get; }
        bool Valid { get; }
    }

    /// <summary>
    /// A cached value that refreshes itself; manualRefresh asks for an update ahead of time.
    /// </summary>
    public interface iAutoupdatedValue<T> : iCachedValue<T>
    {
        int RefreshTime { get; set; }
        bool manualRefresh(Action<bool, iAutoupdatedValue<T>> callback = null);
    }

    /// <summary>
    /// An object that gives a content hash of itself.
    /// </summary>
    public interface iHashable
    {
        Hash getHash();
    }
}

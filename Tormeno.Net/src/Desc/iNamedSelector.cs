namespace Tormeno.Net.Desc
{
    public interface iNamedSelector<out T> : iSelector<T>
    {
        /// <summary>
        /// Lookup by name in addition to lookup by id.
        /// </summary>
        T getItem(string name);

        /// <summary>
        /// The same lookup by name.
        /// </summary>
        T this[string name] { get; }
    }
}

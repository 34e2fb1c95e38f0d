/*
 * Pairs a value with its display title for binding in lists. ToString returns the title, and
 * equality stays reference-based.
 */
namespace ElbeBex.Rcu
{
    public class NamedEnumItem<T>
    {
        public NamedEnumItem(T value, string title)
        {
            Value = value;
            Title = title;
        }
               
        public T Value { get; private set; }

        public string Title { get; private set; }

        public override string ToString()
        {
            return Title;
        }
    }
}

/*
 * Pairs Load from a string with Save to a string for text-based persistence.
 */
namespace ElbeBex.Rdf
{
    public interface IStringSerializable
    {
        void Load(string source);
        string Save();
    }
}

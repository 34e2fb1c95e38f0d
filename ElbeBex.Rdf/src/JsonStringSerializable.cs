/*
 * Saves the derived object's public properties as JSON; Load fills this same instance in place.
 */
using Newtonsoft.Json;

namespace ElbeBex.Rdf
{
    public class JsonStringSerializable : IStringSerializable
    {
        public void Load(string source)
        {
            JsonConvert.PopulateObject(source, this);
        }

        public string Save()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}

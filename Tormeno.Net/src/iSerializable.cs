/*
 * Saves state to a SerialStream and loads it back from one.
 */
using Tormeno.Net.Libs;

namespace Tormeno.Net
{
    public interface iSerializable 
    {
        void save(SerialStream st);
        void load(SerialStream st);        
    }
}

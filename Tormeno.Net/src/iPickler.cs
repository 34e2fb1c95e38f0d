using Tormeno.Net.Libs;

namespace Tormeno.Net
{
    /// <summary>
    /// Описывает интерфейс объекта, снимок состояния которого можно записать методом pickle
    /// </summary>
    public interface iPickler
    {
        /// <summary>
        /// Writes a snapshot of the object's state to the stream.
        /// </summary>
        void pickle(SerialStream st);
    }
}

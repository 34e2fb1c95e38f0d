namespace Tormeno.Net.Data
{
    /// <summary>
    /// One unstructured set of parameters pushed by a device's data stream (iDataPusher.Sink).
    /// </summary>
    public interface iRecord
    {
    }
}

/*
 * Holds the channel filter value that the main page loads and saves as a user setting.
 */
namespace ElbeBex.Rdf
{
    public class RdfChannelFilterDisplaySettings
    {
        public int Filter { get; set; }
    }
}

using Net.Services.ASCD;

namespace ElbeBex.Mds.ManualMode
{
    /// <summary>
    /// The words set of the connected receiver unit, as the ARINC words screen hands it the
    /// operator's sending settings.
    /// </summary>
    public interface IWordsSetViewModel : IUpdatable<ESourceIDEnum>, IUpdatable<EArincChannelEnum>, IUpdatable<EArincTypeSendEnum>
    {
    }
}

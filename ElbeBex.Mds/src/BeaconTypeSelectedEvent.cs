/*
 * Immutable message carrying one CurrDevTypeEnum value, set once in the constructor and exposed
 * read-only.
 */
namespace ElbeBex.Mds
{
    using Net.Services.Gspn1.Cuba;

    public class BeaconTypeSelectedEvent
    {
        public BeaconTypeSelectedEvent(CurrDevTypeEnum type)
        {
            Type = type;
        }

        #region props

        public CurrDevTypeEnum Type { get; }

        #endregion props
    }
}

/*
 * Event types: one carries the newly chosen send type; WordChangedEvent carries no data.
 */
using Net.Services.ASCD;

namespace ElbeBex.Mds
{
    public class SendTypeChangedEvent
    {
        public SendTypeChangedEvent(EArincTypeSendEnum sendType)
        {
            SendType = sendType;
        }

        public EArincTypeSendEnum SendType { get; }
    }

    public class WordChangedEvent
    {
    }
}

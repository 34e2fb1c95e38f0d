/*
 * Empty marker type with no members; it carries no data.
 */
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services;
using Net.Services.Gspn1.Cuba;

namespace ElbeBex.Mds
{
    public class ConfIdChangedEvent
    {
    }
}

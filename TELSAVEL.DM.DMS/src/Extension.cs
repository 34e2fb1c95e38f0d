/*
 * Maps Offline, Online and Degradation onto the DM service's LinkState of the same name; any other
 * value throws ArgumentOutOfRangeException.
 */
using Tormeno.Net.Gears;
using Tormeno.Net.Service.DM;
using System;

namespace TELSAVEL.DM.DMS
{
    public static class Extension
    {
        public static LinkState toDmLinkState(this eLinkState s)
        {
            switch (s)
            {
                    case eLinkState.Offline:
                    return LinkState.Offline;
                    case eLinkState.Online:
                    return LinkState.Online;
                    case eLinkState.Degradation:
                    return LinkState.Degradation;
                    default:
                        throw new ArgumentOutOfRangeException();
            }
        }
    }
}

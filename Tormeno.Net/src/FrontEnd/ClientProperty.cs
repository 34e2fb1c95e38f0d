/*
 * Binds a property description to an interface and builds client-side requests for that property.
 * Get requests carry no value. A set request first obtains a value object from the interface's
 * data factory for the target VID and this property's ID, and carries it as the request's Value.
 */
using Tormeno.Net.Desc;
using Tormeno.Net.Libs;

namespace Tormeno.Net.FrontEnd
{
    public class ClientProperty : iClientProperty
    {
        public ClientProperty(iInterface ifc, iProperty desc)
        {
            Interface = ifc;
            Description = desc;
        }

        #region iClientElement<iPropertyRequest> Members

        /// <summary>
        /// The generic entry point always builds a get request.
        /// </summary>
        public iPropertyRequest createRequest(iUser sender, iNetAddress address, int vid)
        {
            return createGetRequest(sender, address, vid);
        }

        public iPropertyRequest createGetRequest(iUser sender, iNetAddress address, int vid)
        {
            return new PropertyRequest(this, sender, address, vid);
        }

        public iPropertyRequest createSetRequest(iUser sender, iNetAddress address, int vid)
        {
            Instance value;
            // Returns null instead of a request when the data factory has no value type for this
            // VID and property ID, so callers must check the result.
            if (!Interface.DataFactory.instantiatePropertyValue(vid, Description.ID, out value))
                return null;

            return new PropertyRequest(this, sender, address, vid, value);
        }

        #endregion

        #region iClientProperty Members

        public iInterface Interface { get; private set; }
        public iProperty Description { get; private set; }

        #endregion

    }
}

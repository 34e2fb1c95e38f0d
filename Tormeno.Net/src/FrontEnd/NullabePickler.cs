/*
 * Implements a pickler that writes nothing; property requests use it for getters, which send no
 * payload.
 */
using Tormeno.Net.Desc;
using Tormeno.Net.Libs;

namespace Tormeno.Net.FrontEnd
{
    public class NullabePickler : iPickler
    {
        #region iPickler Members

        public void pickle(SerialStream st)
        {

        }

        #endregion
    }
}

using Tormeno.UDDB.Events;
using Tormeno.UDDB.Grammar;

namespace Tormeno.UDDB
{
    /// <summary>
    /// Has no members, and nothing shown here uses it.
    /// </summary>
    class DeivceDatabase
    {
        public DeivceDatabase()
        {
        }
    }
}

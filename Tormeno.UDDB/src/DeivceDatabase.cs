
/*
 * Empty class with only a default constructor and no members.
 */
namespace Tormeno.UDDB
{
    class DeivceDatabase
    {
        public DeivceDatabase()
        {
        }
    }
}

/*
 * Model object of meta type ArrayItem whose validate always returns 0.
 */
namespace Tormeno.UDDB
{
    public class ArrayItemType : Object
    {
        public override MetaType MetaType
        { get { return Tormeno.UDDB.MetaType.ArrayItem; } }

        public override int validate()
        {
            return 0;
        }
    }
}

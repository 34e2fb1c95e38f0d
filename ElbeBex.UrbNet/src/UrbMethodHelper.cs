/*
 * Extension methods that call an IUrbMethod with loosely typed arguments. Each argument fills the
 * argument item at the same index, either through its own serialization or by direct assignment to
 * Value. Results are either deserialized into a new object or cast from the returned Value.
 */
using Tormeno.Net.Desc;
using System.Threading.Tasks;

namespace ElbeBex.UrbNet
{
    public static class UrbMethodHelper
    {
        private static void ParseArg(object arg, Instance val)
        {
            if (arg is IUrbSerializable)
                ((IUrbSerializable) arg).SerializeTo(val);
            else
                val.Value = arg;
        }

        private static TReturn ParseRet<TReturn>(Instance val) where TReturn : new()
        {
            // The branch is chosen at run time. A type implementing IUrbDeserializable is built
            // and filled, and anything else is cast from Value, so CallWithArgs<int> needs a boxed
            // int in the reply.
            if (typeof(IUrbDeserializable).IsAssignableFrom(typeof(TReturn)))
            {
                var retval = new TReturn();
                ((IUrbDeserializable)retval).DeserializeFrom(val);
                return retval;
            }
            else
            {
                return (TReturn)val.Value;
            }
        }

        public static async Task<Instance> CallWithArgs(this IUrbMethod mthd, params object[] arguments)
        {
            var args = mthd.CreateArgs();
            // Argument i goes to item i of the cloned list. For example, (5, p) with p an
            // IUrbSerializable sets item 0's Value to 5 and serializes p into item 1.
            for (int i = 0; i < arguments.Length; ++i)
                ParseArg(arguments[i], args.getItem(i).Value);
            return await mthd.Call(args);
        }

        public static async Task<TReturn> CallWithResult<TReturn>(this IUrbMethod mthd, Instance args = null) 
            where TReturn : IUrbDeserializable ,new()
        {
            var retval = await mthd.Call(args);
            var ret = new TReturn();
            ret.DeserializeFrom(retval);
            return ret;
        }

        public static async Task<TReturn> CallWithArgs<TReturn>(this IUrbMethod mthd, 
            params object[] arguments) where TReturn : new()
        {
            var args = mthd.CreateArgs();
            for (int i = 0; i < arguments.Length; ++i)
                ParseArg(arguments[i], args.getItem(i).Value);
            var retval = await mthd.Call(args);
            return ParseRet<TReturn>(retval);
        }
    }
}

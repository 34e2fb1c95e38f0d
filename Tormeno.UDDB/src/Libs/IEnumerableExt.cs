/*
 * Lazily yields the items of a non-generic sequence that are of type TResult, skipping nulls and
 * items of any other type.
 */
namespace Tormeno.UDDB.Libs
{
    using System.Collections;
    using System.Collections.Generic;

    public static class IEnumerableExt {  
        public static IEnumerable<TResult> TryCast<TResult>(this IEnumerable source) where TResult : class
        {
            foreach(var item in source)
            {
                var x = item as TResult;
                if(x != null)
                    yield return x;
            }
        }
    }
}

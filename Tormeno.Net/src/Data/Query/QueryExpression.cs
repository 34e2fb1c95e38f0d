/*
 * Declares the operators a query match can use and an observer that receives expression groups and
 * items, then a close call.
 */
using Tormeno.Net.Desc;

namespace Tormeno.Net.Data.Query
{
    public enum eMatchOp
    {
        /// <summary>
        /// EQ is fixed at 0 and the rest count up in declared order, so inserting a value renumbers
        /// every one after it.
        /// </summary>
        EQ = 0, NE, GT, GTE, LT, LTE, IN, NIN, RANGE, NOT, AND, OR, NOR
    }

    public interface iObserver
    {
        void group(QueryExpressionGroup v);
        void item(QueryExpressionItem v);
        void close();
    }
}

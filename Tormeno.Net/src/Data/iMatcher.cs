/*
 * Contract that tests whether an Instance value satisfies a QueryExpression and returns the result
 * as a bool.
 */
using Tormeno.Net.Data.Query;
using Tormeno.Net.Desc;

namespace Tormeno.Net.Data
{
    public interface iMatcher
    {
        bool match(QueryExpression query, Instance value);
    }

}

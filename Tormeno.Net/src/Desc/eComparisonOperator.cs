/*
 * Six comparison operators, numbered in declared order from Equal as 0 to GreatEqual as 5.
 */
namespace Tormeno.Net.Desc
{
    public enum eComparisonOperator
    {
        Equal,
        NotEqual,
        Less,
        Great,
        LessEqual,
        GreatEqual
    }
}

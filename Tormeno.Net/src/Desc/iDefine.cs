/*
 * Interface element that holds an Instance value together with its iType.
 */
namespace Tormeno.Net.Desc
{
    public interface iDefine : iElement, iEntity
    {
       Instance Value { get; }

        iType Type { get; }
    }
}

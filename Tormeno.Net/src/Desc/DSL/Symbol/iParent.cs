using System.Collections.Generic;
using Tormeno.Net.Libs;

namespace Tormeno.Net.Desc.DSL.Symbol
{
    public interface iParent<out T> where T : iNamed
    {
        /// <summary>
        /// Children in order.
        /// </summary>
        IReadOnlyList<T> Childs { get; }

        /// <summary>
        /// Ищет потомка по имени. Если его нет - самостоятельно создает и возвращает
        /// </summary>
        T getChildByName(string name);
    }
}

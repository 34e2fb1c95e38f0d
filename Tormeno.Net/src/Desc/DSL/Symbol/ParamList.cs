/*
 * Keeps parameter names mapped to type strings, refusing a null name with ArgumentNullException
 * and a name already present with a SymbolException that has no node.
 */
using System;
using System.Collections.Generic;

namespace Tormeno.Net.Desc.DSL.Symbol
{
    public class ParamList
    {
        private Dictionary<String, String> dict = new Dictionary<String, String>();

        public void addParam(String name, String type)
        {
            if (name == null) throw new ArgumentNullException("name");
            if (dict.ContainsKey(name)) throw new SymbolException((iSymbolNode)null, String.Format("Символ уже содержит параметр с именем {0}", name), null);
            dict.Add(name, type);
        }
    }
}

/*
 * Describes a reference from a symbol node to a parameter or to another symbol: its link name,
 * kind, arguments and inline flag. The first constructor reads the kind and the inline flag from
 * text, and resolve turns the link into a symbol name.
 */
using System;
using System.Collections.Generic;

namespace Tormeno.Net.Desc.DSL.Symbol
{
    
    // ключ .. ключ . ключ
    public class SymbolReference : iSymbolReference
    {
        public const String cParamTypeName = "param";
        public const String cSymbolTypeName = "symbol";
        public const String cSymbolTypeNameDefault = "0";

        public SymbolReference(String link, String type = null, IEnumerable<KeyValuePair<String, String>> args = null)
        {
            Link = link;
            Args = args == null ? new List<KeyValuePair<String, String>>(1) : new List<KeyValuePair<String, String>>(args);

            

            // Null or "param" means Parameter; "symbol" or "0" means Symbol. Case is ignored, and
            // any other text throws.
            if (type == null) Type = eSymbolReferenceType.Parameter;
            else
                if (type.Equals(cParamTypeName, StringComparison.InvariantCultureIgnoreCase)) Type = eSymbolReferenceType.Parameter;
            else
                if (type.Equals(cSymbolTypeName, StringComparison.InvariantCultureIgnoreCase)) Type = eSymbolReferenceType.Symbol;
            else
                if (type.Equals(cSymbolTypeNameDefault, StringComparison.InvariantCultureIgnoreCase)) Type = eSymbolReferenceType.Symbol;
            else
                throw new Exception(String.Format("Неизвестный тип {0} для SymbolReference", type));

            Inline = false;

            foreach(var it in Args)
            {
                // Only the first "inline" argument counts: "true" or an empty value makes the
                // reference inline, and any other value leaves it false.
                if (it.Key == "inline")
                {
                    Inline = it.Value == "true" || (String.IsNullOrEmpty(it.Value));
                    break;
                }
            }
        }

        /// <summary>
        /// This form leaves Args null and Inline false.
        /// </summary>
        public SymbolReference(String link, eSymbolReferenceType type = eSymbolReferenceType.Parameter)
        {
            Type = type;
            Link = link;
        }

        public Boolean Inline { get; set; }

        public String Link { get; set; }

        public eSymbolReferenceType Type { get; set; }

        public IReadOnlyList<KeyValuePair<String, String>> Args { get; private set; }


        public String resolve(iParamResolver param_resolver)
        {
            // A symbol link is already the name. A parameter link is looked up through the
            // resolver and throws when it is not found.
            if (Type == eSymbolReferenceType.Symbol) return Link;
            String str_link;
            if (param_resolver.tryResolve(Link, out str_link)) return str_link;
            throw new Exception("Не удалось найти параметр с именем " + Link);
        }

        public override string ToString()
        {
            // For example, link motor of kind Symbol prints "&motor:Symbol".
            return "&" + Link + ":" + Type.ToString();
        }
    }

}

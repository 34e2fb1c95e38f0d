/*
 * Parses a symbol.feature attribute into a feature set and hands the set to a callback. When the
 * name or prefix differs (compared ignoring case), it returns false and does not call the
 * callback. Unreadable values and unknown feature names throw instead.
 */
using System;
using System.Collections.Generic;
using Tormeno.Net.Libs;
using Tormeno.UDDB;

namespace Tormeno.Net.Desc.DSL.Symbol
{
    public class SymbolFeatureAttr
    {
        /// symbol.feature.* симфичи
        public static String cName = "feature";
        public static String cPrefix = "symbol";
 
        public static bool tryApply(Tormeno.UDDB.Attribute attr, Action<EnumSet<eSymbolFeature>> apply)
        {
            if (!attr.Name.Equals(cName, StringComparison.InvariantCultureIgnoreCase)) return false;
            if (!attr.PrefixString.Equals(cPrefix, StringComparison.InvariantCultureIgnoreCase)) return false;
            EnumSetBuilder<eSymbolFeature> symbol_features = new EnumSetBuilder<eSymbolFeature>();

            // прочитать аргументы симфич
            for (int c = 0; c < attr.ArgsCount; c++)
            {
                KeyValuePair<String, String> arg = attr.getArg(c);
                
                String nm;
                bool val;

                // A positional argument names a feature and enables it; for example, a bare Ignore
                // argument adds Ignore.
                if (arg.Key.isAutoAsignedArgName())
                {
                    // каждая фича есть ключ к себе.
                    nm = arg.Value;
                    val = true;
                }
                else
                {
                    nm = arg.Key;
                    // Named values are compared case-sensitively: only "0", "false", "1" and
                    // "true" are accepted, so "True" throws.
                    if (arg.Value == "0" || arg.Value == "false") val = false;
                    else if (arg.Value == "1" || arg.Value == "true") val = true;
                    else throw new Exception(String.Format("Атрибут {0} имеет аргумент {1} cо значением ", cName, nm) +
                           String.Format("{0}' не поддающимся расшифровке", arg.Value));
                }

                // A disabled feature is simply not added; the builder starts empty, so false never
                // removes anything.
                if (val)
                {
                    try
                    {
                        // The builder throws on a name that is not a feature, and that error is
                        // wrapped with the attribute and feature name.
                        symbol_features.@add(nm);
                    }
                    catch (Exception e)
                    {
                        throw new Exception(String.Format("Атрибут {0} не имеет фичи с именем {1}", cName, nm), e);
                    }
                }

            }

            // Called even when there are no arguments, which gives an empty set; Symbol then
            // assigns that set as its features.
            apply(symbol_features.done());
            return true;
        }
    }

}

/*
 * Parses the symbol.* attributes of a symbol description (name, alias, ref and context) into
 * values handed to a callback. Each tryApply returns false with no effect when the prefix or name
 * differs. Otherwise it checks the arguments, builds the result and calls the callback once
 * (context calls it once per argument), then returns true. Unnamed arguments, recognised by
 * isAutoAsignedArgName, act as positional values and named ones as key/value pairs. A malformed
 * attribute throws instead of returning false.
 */
using System;
using System.Collections.Generic;

namespace Tormeno.Net.Desc.DSL.Symbol
{
    /// <summary>
    /// symbol.name(name): the struct is a symbol (or a node renamed) of that name.
    /// </summary>
    public static class SymbolNameAttr
    {
        public const String cName = "name";
        /// <summary>
        /// This prefix is repeated in each parser class and compared ignoring case by
        /// SymbolAttr.@is.
        /// </summary>
        public const String cPrefix = "symbol";

        public static bool tryApply(Tormeno.UDDB.Attribute attr, Action<String> apply)
        {
            if (!SymbolAttr.@is(attr, cPrefix, cName)) return false;
            var name = attr.getArg(0, "name");
            // A null or empty name is refused, so apply always receives a non-empty string.
            if (String.IsNullOrEmpty(name)) throw new Exception($"Атрибут {cPrefix}.{cName} без имени");
            apply(name);
            return true;
        }
    }

    /// <summary>
    /// symbol.alias(alias_name, key: value, ...): the symbol answers to alias_name where the
    /// context holds those key values.
    /// </summary>
    public static class SymbolAliasAttr
    {
        public const String cName = "alias";
        public const String cPrefix = "symbol";

        /// <summary>
        /// host becomes the aliased symbol of the new Alias. The first pass looks for the single
        /// unnamed argument and uses it as the alias name. The second pass turns every named
        /// argument into a constraint. Example: symbol.alias(led, vid: 42) gives Alias "led" with
        /// constraint vid = 42.
        /// </summary>
        public static bool tryApply(Tormeno.UDDB.Attribute attr, iSymbol host, Action<Alias> apply)
        {
            if (!SymbolAttr.@is(attr, cPrefix, cName)) return false;
            Alias alias = null;
            for (int i = 0; i < attr.ArgsCount; i++)
            {
                var arg = attr.getArg(i);
                if (arg.Key.isAutoAsignedArgName())
                {
                    // A second unnamed argument is an error rather than being ignored.
                    if (alias != null) throw new Exception($"Атрибут {cPrefix}.{cName}: лишний аргумент {arg.Value}");
                    alias = new Alias(arg.Value, host);
                }
            }
            if (alias == null) throw new Exception($"Атрибут {cPrefix}.{cName} без имени псевдонима");
            for (int i = 0; i < attr.ArgsCount; i++)
            {
                var arg = attr.getArg(i);
                // A key repeated within one attribute overwrites its earlier value in
                // addConstraint, so the last one wins.
                if (!arg.Key.isAutoAsignedArgName()) alias.addConstraint(arg.Key, arg.Value);
            }
            apply(alias);
            return true;
        }
    }

    /// <summary>
    /// symbol.ref(link, type: param|symbol, inline, ...): the node stands for another symbol
    /// (or for the symbol a parameter names).
    /// </summary>
    public static class SymbolRefAttr
    {
        public const String cName = "ref";
        public const String cPrefix = "symbol";

        /// <summary>
        /// The first unnamed argument becomes the link. A named type argument sets the type, and a
        /// later one overwrites it. A later unnamed "inline" becomes the pair ("inline", ""), and
        /// all other arguments are passed on unchanged. Because the link test comes first, a
        /// leading unnamed "inline" is taken as the link. Example: symbol.ref(Led, inline, type:
        /// symbol, color: red) gives link "Led", type "symbol" and args [inline:"", color:red].
        /// </summary>
        public static bool tryApply(Tormeno.UDDB.Attribute attr, Action<iSymbolReference> apply)
        {
            if (!SymbolAttr.@is(attr, cPrefix, cName)) return false;
            String link = null, type = null;
            var args = new List<KeyValuePair<String, String>>();
            for (int i = 0; i < attr.ArgsCount; i++)
            {
                var arg = attr.getArg(i);
                if (arg.Key.isAutoAsignedArgName() && link == null) link = arg.Value;
                else if (arg.Key == "type") type = arg.Value;
                else if (arg.Key.isAutoAsignedArgName() && arg.Value == "inline") args.Add(new KeyValuePair<String, String>("inline", ""));
                else args.Add(arg);
            }
            // A reference needs a non-empty link; type may stay null.
            if (String.IsNullOrEmpty(link)) throw new Exception($"Атрибут {cPrefix}.{cName} без ссылки");
            apply(new SymbolReference(link, type, args));
            return true;
        }
    }

    /// <summary>
    /// symbol.context(key: value, ...): values the node puts into its instances' context.
    /// </summary>
    public static class SymbolContextAttr
    {
        public const String cName = "context";
        public const String cPrefix = "symbol";

        /// <summary>
        /// Every argument must be named. Each one becomes a fresh ValueAction passed to apply at
        /// once. If an unnamed argument comes later in the list, the earlier pairs have already
        /// been applied when the exception is thrown.
        /// </summary>
        public static bool tryApply(Tormeno.UDDB.Attribute attr, Action<String, iContextAction<String>> apply)
        {
            if (!SymbolAttr.@is(attr, cPrefix, cName)) return false;
            for (int i = 0; i < attr.ArgsCount; i++)
            {
                var arg = attr.getArg(i);
                if (arg.Key.isAutoAsignedArgName()) throw new Exception($"Атрибут {cPrefix}.{cName}: аргумент {arg.Value} без имени");
                apply(arg.Key, new Context<String>.ValueAction(arg.Value));
            }
            return true;
        }
    }

    internal static class SymbolAttr
    {
        /// <summary>
        /// The same case-insensitive name and prefix test as LensAttr.@is, with the prefix passed
        /// in as a parameter.
        /// </summary>
        public static bool @is(Tormeno.UDDB.Attribute attr, String prefix, String name)
        {
            return attr.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)
                && attr.PrefixString != null && attr.PrefixString.Equals(prefix, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}

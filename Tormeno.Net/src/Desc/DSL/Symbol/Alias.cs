using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Tormeno.Net.Desc.DSL.Symbol
{
    /// <summary>
    /// A name a symbol answers to, valid where the context holds the constraint values (e.g. the
    /// vid of the device).
    /// </summary>
    public class Alias : iAlias
    {
        private readonly Dictionary<string, string> constraints = new Dictionary<string, string>();

        public Alias(string name, iSymbol symbol)
        {
            Name = name;
            AliasedSymbol = symbol;
        }

        public string Name { get; }
        public iSymbol AliasedSymbol { get; }
        public IReadOnlyDictionary<string, string> Constraints { get { return constraints; } }

        public void addConstraint(string key, string value)
        {
            constraints[key] = value;
        }

        public bool Equals(iAlias o)
        {
            if (o == null || o.Name != Name || o.Constraints.Count != constraints.Count) return false;
            foreach (var kv in constraints)
            {
                string v;
                if (!o.Constraints.TryGetValue(kv.Key, out v) || v != kv.Value) return false;
            }
            return true;
        }

        public override string ToString()
        {
            return Name + "(" + string.Join(", ", constraints.Select(kv => kv.Key + ":" + kv.Value)) + ") -> " + AliasedSymbol?.Name;
        }
    }

    /// <summary>
    /// The aliases of one symbol.
    /// </summary>
    public class AliasList : IEnumerable<Alias>
    {
        private readonly List<Alias> items = new List<Alias>();

        /// <summary>
        /// An alias equal to one already held is refused.
        /// </summary>
        public void add(Alias a)
        {
            if (a == null) throw new ArgumentNullException(nameof(a));
            if (items.Any(it => it.Equals(a))) throw new Exception("Псевдоним уже объявлен: " + a);
            items.Add(a);
        }

        public int Count { get { return items.Count; } }

        public IEnumerator<Alias> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    /// <summary>
    /// How aliases are matched against a context.
    /// </summary>
    public class MatchOption
    {
        /// <summary>
        /// When set, a constraint whose key the context lacks rules the alias out; otherwise it
        /// only adds nothing to the weight.
        /// </summary>
        public bool Strict { get; set; }
    }

    /// <summary>
    /// A candidate with its weight (higher is a better match; 0 is no match).
    /// </summary>
    public class MatchingResult<T>
    {
        public MatchingResult(T value, double weight)
        {
            Value = value;
            Weight = weight;
        }

        public T Value { get; }
        public double Weight { get; }

        public override string ToString() { return Value + " : " + Weight; }
    }

    /// <summary>
    /// All aliases of a symbol library, looked up by name against a context.
    /// </summary>
    public class AliasLibrary
    {
        private readonly Dictionary<string, List<Alias>> by_name = new Dictionary<string, List<Alias>>();

        public AliasLibrary(SymbolLibrary lib)
        {
            Library = lib;
            foreach (var sym in lib.Symbols)
                foreach (var a in sym.Aliases)
                {
                    List<Alias> l;
                    if (!by_name.TryGetValue(a.Name, out l)) by_name.Add(a.Name, l = new List<Alias>());
                    l.Add(a);
                }
        }

        public SymbolLibrary Library { get; }

        /// <summary>
        /// The aliases of that name, best first: an alias whose constraint the context contradicts
        /// weighs 0; otherwise 1 plus one for each constraint the context confirms, so the more
        /// specific alias wins.
        /// </summary>
        public List<MatchingResult<iAlias>> find(string alias_name, iContext<string> context, MatchOption op = null)
        {
            var res = new List<MatchingResult<iAlias>>();
            List<Alias> l;
            if (!by_name.TryGetValue(alias_name, out l)) return res;
            foreach (var a in l)
                res.Add(new MatchingResult<iAlias>(a, weigh(a, context, op)));
            return res.OrderByDescending(r => r.Weight).ToList();
        }

        private static double weigh(Alias a, iContext<string> context, MatchOption op)
        {
            double w = 1;
            foreach (var kv in a.Constraints)
            {
                string v;
                if (context == null || !context.tryGet(kv.Key, out v))
                {
                    if (op != null && op.Strict) return 0;
                    continue;
                }
                if (v != kv.Value) return 0;
                w += 1;
            }
            return w;
        }
    }

    public static class WellKnownAliasRegistry
    {
        /// <summary>
        /// The aliases of diagnostic symbols (functional and design views).
        /// </summary>
        public static IEnumerable<eWellKnownAliases> getAllDiagnosticsAliaseses()
        {
            yield return eWellKnownAliases.diag_func;
            yield return eWellKnownAliases.diag_design;
        }
    }
}

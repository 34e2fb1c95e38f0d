/*
 * Describes the parameters a context accepts, pairs a parameter with its initial value, and
 * collects declarations whose names must be unique. In Context, the ByRef flag decides whether the
 * value is shared or cloned.
 */
using Tormeno.Net.Libs;
using System.Collections.Generic;

namespace Tormeno.Net.Desc.DSL.Scheme
{

    public class ContextParameter : iNamed
    {
        public ContextParameter(string name, iType type, bool ref_mode = false)
        {
            this.Name = name;
            this.Type = type;
            this.ByRef = ref_mode;
        }

        public string Name { get; }
        public iType Type { get; }

        public bool ByRef { get; }
    }

    /// <summary>
    /// Both members are checked for null here, so Context can read them without further checks.
    /// </summary>
    public struct ContextParametrInitializer
    {
        public readonly ContextParameter Parametr;
        public readonly Instance Value;
        public ContextParametrInitializer(ContextParameter p, Instance v)
        {
            if (p == null) throw new System.ArgumentNullException("p");
            if (v == null) throw new System.ArgumentNullException("v");
            Parametr = p;
            Value = v;
        }
    }

    public class ContextParametersDeclaration : Libs.Feature.iComposite<ContextParameter>
    {
        /// <summary>
        /// Shared sentinel for a declaration with no parameters; add replaces it with a private
        /// list before the first insert, so the shared instance stays empty.
        /// </summary>
        private static List<ContextParameter> empty_list = new List<ContextParameter>(1);
        List<ContextParameter> args;
        public ContextParametersDeclaration()
        {
            args = empty_list;
        }
        public ContextParametersDeclaration(IEnumerable<ContextParameter> list)
        {
            args = new List<ContextParameter>(list);
        }
        public void add(ContextParameter p)
        {
            if (p == null) throw new System.ArgumentNullException("p");
            if (args == empty_list) args = new List<ContextParameter>();
            // Names must be unique; a second parameter with the same name is rejected before it is
            // added.
            if (args.getByName(p.Name) != null) throw new System.ArgumentException(string.Format("Параметр с именем {0} уже существует",p.Name));
            args.Add(p);
        }
        public IReadOnlyList<ContextParameter> Items { get { return args; } }
    }
}

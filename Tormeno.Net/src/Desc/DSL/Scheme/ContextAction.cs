/*
 * Defines actions that scheme items attach to an evaluation context, and a factory that picks the
 * action kind from its first argument. The owning item sets Site after construction.
 * PushAction.validate falls back to that site's name, so Site must be assigned before validation.
 */
using Tormeno.Net.Libs;
using System.Collections.Generic;
using System.Linq;

namespace Tormeno.Net.Desc.DSL.Scheme
{
    public class ValidationContext
    {

    }

    public abstract class ContextAction : iContextAction, iValidable<ValidationContext, System.Exception>
    {
        public abstract void apply(iContext ctx, Instance site_value);

        public ContextAction(eContextAction t)
        {
            this.Type = t;
        }

        public eContextAction Type { get; }

        public SchemeItem Site { get; set; }

        public abstract void validate(ValidationContext context, iExceptionLog<System.Exception> dst);

        /// <summary>
        /// Only the Value of the first pair selects the kind; the remaining pairs go to the action.
        /// Empty input yields a null token, which matches no kind and throws SchemeDSLException.
        /// Both "push" and "var" produce a PushAction.
        /// </summary>
        public static ContextAction make(IEnumerable<KeyValuePair<string, string>> args, int args_count)
        {
            //первый аргумент задает тип контекстного действия
            string tok = args.FirstOrDefault().Value;
            IEnumerable< KeyValuePair<string, string>> tail = args.Skip(1);


            if (tok == "push")
            {
                return new PushAction(tail);
            }
            else if (tok == "var")
            {
                return new PushAction(tail);
            }
            throw new SchemeDSLException(string.Format("Неизвестная ContextAction '{0}'", tok));
        }
    }

    public class PushAction : ContextAction
    {
        public PushAction(IEnumerable<KeyValuePair<string, string>> args) : base(eContextAction.Push)
        {
            load(args);
        }
        public string VariableName { get; private set; }
        public string InitializerExpression { get; private set; }

        public override void apply(iContext ctx, Instance site_value)
        {
            ctx.contains(VariableName);
        }

        /// <summary>
        /// Without an explicit name, the variable takes the name of the scheme item it is attached
        /// to; Site must already be set.
        /// </summary>
        public override void validate(ValidationContext context, iExceptionLog<System.Exception> dst)
        {
            if (VariableName == null) VariableName = Site.Name;
        }

        private void load(IEnumerable<KeyValuePair<string, string>> args_list)
        {
            if (args_list.ToArray().Length == 0) return;
        }

        public enum eInitializerType
        {
            None,
            Value,
            ValueItem
        }
    }
}

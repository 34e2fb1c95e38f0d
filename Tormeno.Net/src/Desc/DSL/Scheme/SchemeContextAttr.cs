/*
 * Matches scheme.context, requires at least one argument (the action), and passes
 * ContextAction.make built from all arguments and their count to apply.
 */
using Tormeno.Net.Desc.Attribute;
using System;

namespace Tormeno.Net.Desc.DSL.Scheme
	{
	public class SchemeContextAttr
		{
		public static string cName		= "context";
		public static string cPrefix	= "scheme";

		public static bool tryApply(Tormeno.UDDB.Attribute attr,Action<ContextAction>	apply)
			{
			if (!attr.equal(cPrefix, cName))
				return false;

			if(attr.ArgsCount==0)
				throw new SchemeDSLException($"Атрибут {cPrefix}.{cName} должен иметь как минимум один аргумент 'action'",null);

			apply(ContextAction.make(attr.allArgs,attr.ArgsCount));
			return true;
			}
		}
	}

/*
 * Matches scheme.role and turns argument 0, or the one named 'name', into an eWellknownSchemeRole;
 * a missing argument or an unknown name throws instead of returning false.
 */
using Tormeno.Net.Desc.Attribute;
using System;
using System.Linq;

namespace Tormeno.Net.Desc.DSL.Scheme
	{
	public class SchemeRoleAttr
		{
		public static string cName		= "role";
		public static string cPrefix	= "scheme";

		public static bool tryApply(Tormeno.UDDB.Attribute attr,Action<eWellknownSchemeRole>	apply)
			{
			if (!attr.equal(cPrefix, cName))
				return false;

			var role = attr.getArg(0,"name");
			if (role == null)
				throw new SchemeDSLException($"Атрибут {cPrefix}.{cName} должен иметь один обязательный аргумент", null);

			eWellknownSchemeRole type;
			// Enum.TryParse without ignoreCase is case-sensitive and also accepts numeric strings;
			// the error lists every enum name.
			if (Enum.TryParse<eWellknownSchemeRole>(role, out type))
				{
				apply(type);
				return true;
				}
			else
				throw new SchemeDSLException($"Название роли '{role}' атрибута {cPrefix}.{cName} должно быть одним из элементов списка: {String.Join(", ", Enum.GetNames(typeof(eWellknownSchemeRole)))}", null);
			}
		}
	}

/*
 * Matches scheme.optional and passes every argument value to apply; an attribute with no arguments
 * throws instead of returning false.
 */
using Tormeno.Net.Desc.Attribute;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tormeno.Net.Desc.DSL.Scheme
	{
	public class SchemeOptionalAttr
		{
		public static string cName = "optional";
		public static string cPrefix = "scheme";

		public static bool tryApply(Tormeno.UDDB.Attribute attr,Action<IEnumerable<string>>	apply)
			{
			if (!attr.equal(cPrefix, cName))
				return false;

			if (attr.ArgsCount == 0)
				throw new Exception("Найден пустой атрибут " + cName);

			apply(attr.allArgs.Select(pair => pair.Value));
			return true;
			}
		}
	}

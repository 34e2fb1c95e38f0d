/*
 * Matches scheme.type and passes argument 0 or 'name' and argument 1 or 'vid' to apply, returning
 * true once the attribute matches.
 */
using Tormeno.Net.Desc.Attribute;
using Tormeno.UDDB;
using System;

namespace Tormeno.Net.Desc.DSL.Scheme
	{
	public class SchemeTypeAttr
		{
		public static string cName = "type";
		public static string cPrefix = "scheme";

		public static bool tryApply(Tormeno.UDDB.Attribute attr, Action<string,string> apply)
			{
			if (!attr.equal(cPrefix, cName))
				return false;

			string n	= attr.getArg2(0, "name");
			string vid	= attr.getArg2(1, "vid");
			
			apply(n,vid);

			return true;
			}
		}
	}

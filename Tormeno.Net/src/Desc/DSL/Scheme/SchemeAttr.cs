/*
 * Recognises the 'scheme' attribute, matched case-insensitively by name and accepted with the
 * native prefix or a 'scheme' prefix. tryApply reads its id from a struct type and passes it on;
 * isScheme only reports whether such an attribute exists.
 */
using Tormeno.Net.Desc.Attribute;
using Tormeno.UDDB;
using System;

namespace Tormeno.Net.Desc.DSL.Scheme
	{
 	public class SchemeAttr
		{
		public static string cName = "scheme";

		/// <summary>
		/// Non-struct types are rejected at once; the first matching attribute met by
		/// EnumerateReversed supplies the id, from argument 0 or the one named 'id'.
		/// </summary>
		public static bool tryApply(iType type, Action<int> apply)
			{
			if (type.MetaType != eMetaType.Struct)
				return false;

			foreach (var attr in AttributeExtension.EnumerateReversed(type.Attributes))
				{
				if (attr.Name.Equals(cName, StringComparison.InvariantCultureIgnoreCase))
					{
					if (attr.PrefixString == Tormeno.UDDB.Attribute.cNativePrefix
						|| attr.PrefixString.Equals(cName, StringComparison.InvariantCultureIgnoreCase))
						{
						int id = attr.getArgAsInt(0, "id");
						apply(id);
						return true;
						}
					}
				}
			return false;
			}

		public static bool isScheme(iStructType t)
			{
			if( t.Attributes == null)
				return false;

			foreach (var attr in AttributeExtension.Enumerate(t.Attributes))
				{
				if (attr.Name.Equals(cName, StringComparison.InvariantCultureIgnoreCase))
					{
					if (attr.PrefixString == Tormeno.UDDB.Attribute.cNativePrefix
						|| attr.PrefixString.Equals(cName, StringComparison.InvariantCultureIgnoreCase))
							return true;
					}
				}
			return false;
			}
		}
	}

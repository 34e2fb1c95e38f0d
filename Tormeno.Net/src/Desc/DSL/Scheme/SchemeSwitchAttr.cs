/*
 * Tells whether a struct type carries an attribute with prefix "scheme" and name "switch"; a type
 * with no attribute collection never counts as a switch.
 */
using System;
using Tormeno.UDDB;

namespace Tormeno.Net.Desc.DSL.Scheme
{
    public class SchemeSwitchAttr
    {
        public static string cName = "switch";
        public static string cPrefix = "scheme";
        public static bool isSchemeSwitch(iStructType t)
        {
            if (t.Attributes == null) return false;

            foreach (Tormeno.UDDB.Attribute a in t.Attributes.Enumerate())
            {
                if (a.equal(cPrefix, cName))
                {
                    return true;
                }
            }
            return false;
        }
    }
}

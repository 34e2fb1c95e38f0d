/*
 * Extension helpers that read arguments of a Tormeno.UDDB attribute by alias name, fall back to a
 * positional index, compare attribute names and walk attribute lists without failing on null. Each
 * getter tries the aliases in the order given through tryGetArg and returns the first hit. It
 * looks at the position only when no alias matches. The variants differ in what they do when
 * nothing fits: return null, return false or throw. The integer readers throw when a found value
 * does not parse, rather than moving on to the next alias.
 */
using System;
using System.Collections.Generic;
using Tormeno.UDDB;

namespace Tormeno.Net.Desc
{
// -----------------------------------------------------------------

public static class AttributeExtension
{
    /// <summary>
    /// A key counts as auto-assigned when it parses as an int: "0" and "3" do, "freq" does not, and
    /// a signed key such as "-1" also does. getArg2 relies on this to tell positional arguments
    /// from named ones.
    /// </summary>
    public static bool isAutoAsignedArgName(this string key)
    {
        int  x;

        return int.TryParse( key, out x);
    }

    /// <summary>
    /// Without ignore_case both parts are compared ordinally with ==. The case-insensitive branch
    /// calls Equals on Name and PrefixString, so both must be non-null there.
    /// </summary>
    public static bool equal(this Tormeno.UDDB.Attribute  attr, string prefix, string name, bool ignore_case = false)
    {
        if ( !ignore_case)
            return attr.Name == name && attr.PrefixString == prefix;

        return attr.Name.Equals( name, StringComparison.InvariantCultureIgnoreCase) && attr.PrefixString.Equals( prefix, StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Returns the value of the first alias that exists. It returns null if none does, including
    /// when no aliases are passed.
    /// </summary>
    public static string getArg(this Tormeno.UDDB.Attribute  attr, params string[]  aliases)
    {
        string  attr_arg;

        foreach ( var alias in aliases)
        {
            if ( attr.tryGetArg(alias, out attr_arg)) return attr_arg;
        }

        return null;
    }

    /// <summary>
    /// After the alias search it returns whatever argument sits at inx, so a named argument at that
    /// position is returned too.
    /// </summary>
    public static string getArg(this Tormeno.UDDB.Attribute  attr, int inx, params string[]  aliases)
    {
        string  attr_arg;

        foreach ( var alias in aliases)
        {
            if ( attr.tryGetArg(alias, out attr_arg)) return attr_arg;
        }

        if ( inx < attr.ArgsCount) return attr[ inx ].Value;

        return null;
    }

    /// <summary>
    /// The positional fallback applies only to an argument with a numeric key. With args (0=5,
    /// freq=7) and inx 1, the key "freq" is named, so the result is null.
    /// </summary>
    public static string getArg2(this Tormeno.UDDB.Attribute  attr, int inx, params string[]  aliases)
    {
        string  attr_arg;

        foreach ( var alias in aliases)
        {
            if ( attr.tryGetArg(alias, out attr_arg)) return attr_arg;
        }

        if ( inx < attr.ArgsCount)
        {
            if ( isAutoAsignedArgName(attr[inx].Key)) return attr[ inx ].Value;
        }

        return null;
    }

    /// <summary>
    /// A matching alias with a non-integer value throws at once, and later aliases are not tried.
    /// If neither an alias nor the index matches, the message names the first alias, or the index
    /// when no aliases are given.
    /// </summary>
    public static int getArgAsInt(this Tormeno.UDDB.Attribute  attr, int inx, params string[] aliases)
    {
        string  attr_arg;

        foreach ( var alias in aliases)
        {
            if ( attr.tryGetArg(alias, out attr_arg))
            {
                int  res;
                
                if ( int.TryParse( attr_arg, out res)) return res;
                
                throw new Exception( string.Format("Ошибка при разборе аргумента {0} атрибута {1}, значение должно быть целым числом а не '{2}'", 
                    alias, attr.Name, attr_arg) );
            }
            
        }

        if ( inx < attr.ArgsCount)
        {
            int  res;
            if ( int.TryParse(  attr[ inx ].Value, out res)) return res;
    
            throw new Exception( string.Format("Ошибка при разборе аргумента {0} атрибута {1}, значение должно быть целым числом а не '{2}'", 
                    inx, attr.Name, attr[ inx ].Value) );
        }

        throw new Exception( string.Format("Не найден аргумент {0} атрибута {1}", aliases.Length == 0 ? inx.ToString() : aliases[0], attr.Name));
    }

    /// <summary>
    /// Uses aliases only, never a position. On a false return result is untouched, so a caller's
    /// preset default survives.
    /// </summary>
    public static bool getArgAsInt(this Tormeno.UDDB.Attribute  attr, ref int  result, params string[] aliases)
    {
        string  attr_arg;

        foreach ( var alias in aliases)
        {
            if ( attr.tryGetArg(alias, out attr_arg))
            {
                if ( int.TryParse( attr_arg, out result)) return true;
                
                throw new Exception( string.Format("Ошибка при разборе аргумента {0} атрибута {1}, значение должно быть целым числом а не '{2}'", 
                    alias, attr.Name, attr_arg) );
            }
        }

        return false;
    }

    public static IEnumerable<Tormeno.UDDB.Attribute>  Enumerate(this AttributeList  self)
    {
        // A null list yields nothing instead of throwing.
        if ( self == null) yield break;

        for( int i= 0;  i < self.Count; i++)
            yield return self[ i ];
    }

    public static IEnumerable<Tormeno.UDDB.Attribute>  EnumerateReversed(this AttributeList  self)
    {
        if ( self == null) yield break;

        // Count is read once before walking from the last item back to index 0.
        int  cnt =  self.Count;

        for( int i = cnt - 1;  i >= 0; i--)
            yield return self[ i ];
    }
}

// -----------------------------------------------------------------

}

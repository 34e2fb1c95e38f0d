/*
 * Enumerates an entity's attributes lazily, yields nothing when Attributes is null, and reads the
 * count once at the start.
 */
using System;
using System.Collections.Generic;
namespace Tormeno.Net.Desc{
// -----------------------------------------------------------------

public static class Extension
{
    public static IEnumerable<Tormeno.UDDB.Attribute>  getAttributes( this  iEntity  self)
    {
        int  cnt = 0;

        if ( self.Attributes != null) cnt = self.Attributes.Count;

        for( int i= 0;  i < cnt; i++)
            yield return self.Attributes[i];
    }
}

// -----------------------------------------------------------------

}

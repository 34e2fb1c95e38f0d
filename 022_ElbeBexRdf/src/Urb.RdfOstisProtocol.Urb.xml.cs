using Tormeno.Net.Binary;
using Tormeno.Net.Binary.Primitive;
using Tormeno.Net.Courier;
using Tormeno.Net.Courier.Operation;
using Tormeno.Net.Courier.Operation.Models;
using Tormeno.Net.Desc;
using Tormeno.Net.Libs;
using Tormeno.Net.Xml.UrbResponse.ActArgs;


namespace ElbeBex.Rdf
{     
    /// <summary>
    /// The two antenna types the device reports.
    /// </summary>
    public enum AntennTypeEnum 
    {
        Ecp5ant,
        Ecp9ant,
    }
}   

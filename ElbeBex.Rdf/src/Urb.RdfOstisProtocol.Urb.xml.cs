/*
 * Declares AntennTypeEnum, the antenna type returned by IRdfDriver.GetAntennType and exposed by
 * IRdfSelfControlData.
 */
using Tormeno.Net.Desc;
using Tormeno.Net.Libs;


namespace ElbeBex.Rdf
{     
    public enum AntennTypeEnum 
    {
        Ecp5ant,
        Ecp9ant,
    }
}   

/*
 * Plain settings object with one settable string, SaveFolder.
 */
using System.Xml.Serialization;

namespace ElbeBex.RcuV2
{
    public class PrintWindowSettings 
    {
        public string SaveFolder { get; set; }
    }
}

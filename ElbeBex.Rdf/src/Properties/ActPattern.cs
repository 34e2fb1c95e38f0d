using System.IO;

namespace ElbeBex.Rdf.Properties
{
    /// <summary>
    /// The Word templates the tool prints from, embedded in the assembly.
    /// </summary>
    internal static class ActPattern
    {
        /// <summary>
        /// The act of the direction finder's settings (TemplateRDFAct.docx): content controls tagged
        /// ChanNum, Frequency, Bound, CorrectionToTheNorth (channels table), ExpRDF95Num, PortName,
        /// PortSpeed, Protocol, DataSrcRDF95 (ARP-95 exports), ExpIPNum, DataRecIp, DataRecPort,
        /// DataSrcPI (IP exports) and NowDate.
        /// </summary>
        internal static byte[] TemplateRDFAct
        {
            get
            {
                using (var stream = typeof(ActPattern).Assembly.GetManifestResourceStream("ElbeBex.Rdf.Properties.TemplateRDFAct.docx"))
                using (var mem = new MemoryStream())
                {
                    stream.CopyTo(mem);
                    return mem.ToArray();
                }
            }
        }
    }
}

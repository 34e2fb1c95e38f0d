/*
 * Returns embedded .docx report templates as byte arrays; each property read copies the resource
 * again, so every caller gets a new array.
 */
using System.IO;

namespace ElbeBex.Mds
{
    /// <summary>
    /// The report templates of the wizard (Reports/*.docx, embedded in the assembly).
    /// </summary>
    public static class ReportTemplate
    {
        public static byte[] Report_RRU_ILS85 => Read("Report_RRU_ILS85.docx");

        public static byte[] Report_RRU_VOR85 => Read("Report_RRU_VOR85.docx");

        private static byte[] Read(string name)
        {
            // The resource name carries the namespace prefix, e.g.
            // ElbeBex.Mds.Reports.Report_RRU_VOR85.docx.
            using (var stream = typeof(ReportTemplate).Assembly.GetManifestResourceStream("ElbeBex.Mds.Reports." + name))
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }
    }
}

using Net.Services;
using Net.Services.Mds;

namespace ElbeBex.Mds.Drivers
{
    /// <summary>
    /// The equipment of a test run: the opened ASCD, the GSPN-1 generator found on the device map
    /// and the Tektronix oscilloscope found over VISA. Disposing it releases all three.
    /// </summary>
    public class AscdComplexService : IAscdComplexService
    {
        public AscdComplexService(IUrbHost host, Ascd ascd)
        {
            Ascd = ascd;
            Generator = new GspnGenerator(host);
            Oscilloscope = new TektronixOscilloscope();
        }

        public IAscd Ascd { get; }

        public IGenerator Generator { get; }

        public IOscilloscope Oscilloscope { get; }

        public void Dispose()
        {
            Generator.Dispose();
            Oscilloscope.Dispose();
            Ascd.Dispose();
        }
    }
}

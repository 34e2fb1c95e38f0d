/*
 * Fills an FFM2.FreqPar instance through its wrapper and prints it with a tab indent, checking the
 * header line and the indent depth of the nested fields.
 */
using System.Text;
using Xunit;

namespace ElbeBex.UrbNet.Tests
{
    /// <summary>
    /// The listing of a configuration set (CfgComplexService.Print) prints each record value
    /// through InstanceToJson.
    /// </summary>
    [Collection("uddb")]
    public class PrintTests
    {
        readonly UddbFixture db;

        public PrintTests(UddbFixture db)
        {
            this.db = db;
        }

        [Fact]
        public void Record_values_print_as_an_indented_listing()
        {
            var inst = db.Create("FFM2.FreqPar");
            new FFMSettingsFreq
            {
                AlarmEnabled = true,
                CurrFreq = new FFMFreqConfig { Freq = 108100, CarrCfg = new FFMBounds { Up = 1.25 } },
            }.SerializeTo(inst);
            var sb = new StringBuilder();

            inst.Print(sb, "Freq", 0, "\t");

            // Carriage returns are stripped so the split on newline works with either line ending;
            // lines[3] and lines[5] sit at two and three tabs, one and two levels below the top
            // field on lines[1].
            var lines = sb.ToString().Replace("\r", "").Split('\n');
            Assert.Equal("Freq", lines[0]);
            Assert.Equal("\tAlarmEnable:\teaeEnable", lines[1]);
            Assert.Equal("\t\tu32:\t108100, ", lines[3]);
            Assert.Equal("\t\t\tfp22:\t1.25, ", lines[5]);
        }
    }
}

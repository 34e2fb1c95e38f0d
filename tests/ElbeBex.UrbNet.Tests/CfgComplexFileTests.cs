/*
 * Saves a configuration set built on the complex profile of UddbFixture to a temporary file, then
 * reopens it and copies it into another set. It also checks that a file holding a record outside
 * the profile is rejected on open. Each test writes to its own path, which Dispose deletes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ElbeBex.Core.Common;
using Xunit;

namespace ElbeBex.UrbNet.Tests
{
    /// <summary>
    /// A configuration set kept in a file (ICfgComplexService.CreateNewFile / OpenFile): its
    /// records come from the complex's configuration profile, and the file opens only while the
    /// profile still has the records it was saved with.
    /// </summary>
    [Collection("uddb")]
    public class CfgComplexFileTests : IDisposable
    {
        readonly string file = Path.Combine(Path.GetTempPath(), "cfg-" + Guid.NewGuid().ToString("N") + ".cfg");

        public void Dispose()
        {
            File.Delete(file);
        }

        [Fact]
        public async Task A_saved_set_opens_with_its_values_and_copies_into_another_set()
        {
            var service = new CfgComplexService();
            var set = await service.CreateNewFile(UddbFixture.cComplexCid, file);
            var kit = new DME2KitParam { PowerPUM = 120, PowerUM = 80 };
            kit.ControlMap.CmVswr.Alarm = 1.75;
            await set.Write("KIT1", kit);
            await set.Save();

            var opened = await service.OpenFile(file);
            var read = await opened.Read<DME2KitParam>("KIT1");
            var copy = await service.CreateNewFile(UddbFixture.cComplexCid, file + ".copy");
            await service.Copy(opened, copy);
            var copied = await copy.Read<DME2KitParam>("KIT1");

            // The records follow the order of the profile's file list, and the title "Kits/Kit 1"
            // comes back split at the slash into the path.
            Assert.Equal(new[] { "ANT_ARRAY_LDA0", "KIT1" }, opened.Records.Select(a => a.Id));
            Assert.Equal(new[] { "Kits", "Kit 1" }, opened.Records[1].Path);
            // An equal card hash shows that the reopened file matched the profile it was saved
            // with.
            Assert.Equal(set.Card.Card.Hash, opened.Card.Card.Hash);
            Assert.Equal((120, 80, 1.75), (read.PowerPUM, read.PowerUM, read.ControlMap.CmVswr.Alarm));
            Assert.Equal(1.75, copied.ControlMap.CmVswr.Alarm);
        }

        [Fact]
        public async Task A_file_whose_records_differ_from_the_profile_does_not_open()
        {
            var set = await new CfgComplexService().CreateNewFile(UddbFixture.cComplexCid, file);
            // Adds a record with the id "extra", which is not in the profile, using the first
            // record's type only to have a value, so the saved set no longer matches the profile.
            await set.Write("extra", set.Records[0].ValueType.instantiate());
            await set.Save();

            await Assert.ThrowsAsync<CfgWrongRepoTypeException>(() => new CfgComplexService().OpenFile(file));
        }
    }
}

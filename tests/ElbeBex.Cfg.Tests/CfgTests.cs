using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ElbeBex.UrbNet;
using ElbeBex.UrbNet.Tests;
using ElbeBex.View;
using Xunit;

namespace ElbeBex.Cfg.Tests
{
    /// <summary>
    /// The editor's record item (CfgPropertyViewModel) over a configuration set kept by 027's
    /// CfgComplexService (the device path runs through UrbNetService, a WPF DispatcherObject).
    /// </summary>
    [Collection("uddb")]
    public class CfgTests : IEventable, IDisposable
    {
        readonly string file = Path.Combine(Path.GetTempPath(), "cfg-" + Guid.NewGuid().ToString("N") + ".cfg");

        public IEventBroker Broker { get; } = new DefaultEventBroker(() => null, () => new IEventable[0]);

        public void Dispose()
        {
            File.Delete(file);
        }

        [Fact]
        public async Task A_record_reset_and_applied_in_the_editor_is_written_and_read_back()
        {
            var set = await new CfgComplexService().CreateNewFile(UddbFixture.cComplexCid, file);
            await set.Write("KIT1", new DME2KitParam { PowerPUM = 120, PowerUM = 80 });
            var item = new CfgPropertyViewModel(this, set, set.Records.Single(r => r.Id == "KIT1"));
            await item.Update();
            Assert.False(item.HasChanges);

            item.SetToDefault();
            Assert.True(item.HasChanges);
            item.ApplyChanges();
            for (var i = 0; i < 100 && item.HasChanges; i++) await Task.Delay(50);

            var expected = new DME2KitParam();
            expected.DeserializeFrom(set.Records.Single(r => r.Id == "KIT1").ValueType.instantiate());
            var read = await set.Read<DME2KitParam>("KIT1");
            Assert.False(item.HasChanges);
            Assert.Equal((expected.PowerPUM, expected.PowerUM), (read.PowerPUM, read.PowerUM));
            Assert.NotEqual(120, read.PowerPUM);
        }

        /// <summary>
        /// The file half of backup and restore (CfgDumpService.BackupToFile / RestoreFromFile): the
        /// records a backup writes come back from the file a restore loads. The device halves read and
        /// write through UrbDriver, a WPF DispatcherObject.
        /// </summary>
        [Fact]
        public async Task A_dump_file_gives_back_the_records_it_was_saved_with()
        {
            var dump = new CfgDump
            {
                Card = new CfgCard { Capacity = 4, FreeSpace = 3, RepoList = new[] { 0 } },
                Repos = new[] { new CfgDumpRepo { RepoId = 0,
                    Card = new CfgRepoCardResult { Tag = UddbFixture.cComplexCid, Version = 1, Card = new CfgRepCard { Valid = true, Hash = 77, Records = 2, Capacity = 2 } },
                    Records = new[] { new CfgDumpRepoRecord { Descriptor = new CfgRecordDescriptor(0, 1) { Name = "KIT1" }, Data = new byte[] { 1, 2, 3 } } } } }
            };
            var service = new CfgDumpService(null);
            await service.SaveDumpToFile(file, dump);

            var back = await service.LoadDumpFromFile(file);

            Assert.Equal(Newtonsoft.Json.JsonConvert.SerializeObject(dump), Newtonsoft.Json.JsonConvert.SerializeObject(back));
            // Quoted, as the plain JSON holds it: base64 has no quote, so a random IV cannot spell it.
            Assert.DoesNotContain("\"KIT1\"", File.ReadAllText(file));
        }
    }
}

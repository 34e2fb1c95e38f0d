/*
 * Checks the probe model Library built from the fixture's compiled descriptions. It builds one
 * probe class per PROBE attribute and reads ProbeGate's topics and tag bitfields. Faulty probes of
 * ProbeBad are logged and dropped while its good one is kept, and devices without interface 20 are
 * left out.
 */
using System.Linq;
using TELSAVEL.Net.Services.Probe.Model;
using Xunit;

namespace TELSAVEL.Net.Services.Probe.Tests
{
    [Collection("probe")]
    public class ModelLibraryTests
    {
        readonly Library lib;

        public ModelLibraryTests(ProbeFixture f)
        {
            lib = new Library(f.Library);
        }

        [Fact]
        public void Builds_probes_of_each_kind_from_the_attributes()
        {
            // ProbeGate must build with no logged errors, otherwise the counts and lookups below
            // would test a partial device.
            Assert.DoesNotContain(lib.Exceptions, e => e.Device.VID == ProbeFixture.cGateVid);
            var dev = lib.getDevice(ProbeFixture.cGateVid);
            Assert.Equal("ProbeGate", dev.Name);
            // Five probes: Temperature (1), a sampler (2), Power (3), State (4) and Relay (5),
            // looked up below by name or id.
            Assert.Equal(5, dev.ProbesCount);

            var temp = Assert.IsType<SensorProbe>(dev.getProbe("Temperature"));
            Assert.Equal(1, temp.ID);
            Assert.Equal("value", temp.Args.getArg(0).Name);
            Assert.Equal(1000u, Assert.IsType<SamplerProbe>(dev.getProbe(2)).DataLifetime);

            var power = Assert.IsType<EventProbe>(dev.getProbe(3));
            Assert.Equal(new[] { "PowerLost", "PowerRestored" }, power.Messages.Select(m => m.Name));
            Assert.Equal(1, power.getMessage("PowerLost").Args.Count);

            var state = Assert.IsType<StateProbe>(dev.getProbe(4));
            Assert.Equal("Idle", state.Initial.Name);

            var relay = Assert.IsType<ProxyProbe>(dev.getProbe(5));
            var dep = Assert.Single(relay.Dependencies);
            Assert.Same(state, dep.Probe);
            Assert.Equal("Work", Assert.Single(dep.States).Item2);

            // A dsid carries the vid above bit 32 and the probe id in bits 16..31.
            Assert.Same(power, lib.getProbe(((long)ProbeFixture.cGateVid << 32) | (3L << 16) | 1));
        }

        [Fact]
        public void Reads_tags_and_topics_and_presets_the_probe_tags()
        {
            var dev = lib.getDevice(ProbeFixture.cGateVid);

            // Topic ids are bit positions: 0x5 has bits 0 and 2 set, so load yields Power and
            // Modes but not Thermal.
            Assert.Equal(new[] { "Power", "Thermal", "Modes" }, dev.Topics.Items.OrderBy(t => t.ID).Select(t => t.Name));
            Assert.Equal(new[] { "Power", "Modes" }, dev.Topics.load(0x5).Select(t => t.Name));

            var severity = dev.ProbeTag.getItem("severity");
            Assert.NotNull(severity);
            Assert.NotNull(dev.MessageTag.getItem("alarm"));

            // Kind Sensor (1) in the low four bits, Tag(severity: 1) at the severity field.
            var temp = dev.getProbe("Temperature");
            Assert.Equal(1u | (1u << severity.BitOffset), temp.PTagPresetValue);
            Assert.Equal(1, dev.ProbeTag.load(temp.PTagPresetValue).Single(kv => kv.Key == severity).Value);
        }

        [Fact]
        public void Faulty_probes_are_logged_and_skipped_and_the_validator_fails()
        {
            var dev = lib.getDevice(ProbeFixture.cBadVid);
            var errors = lib.Exceptions.Where(e => e.Device == dev).ToList();

            // Exactly two errors: the unknown Sensor attribute is reported through SourceDesc
            // because no probe exists for it, while the sampler without Args is reported through
            // its Probe. Level is still built.
            Assert.Equal(2, errors.Count);
            Assert.Contains(errors, e => e.SourceDesc != null && e.SourceDesc.Name == "Unknown");
            Assert.Contains(errors, e => e.Probe != null && e.Probe.Name == "Empty");
            Assert.IsType<SensorProbe>(dev.getProbe("Level"));
            Assert.Null(dev.getProbe("Unknown"));

            var validator = new ProbeDSLValidator();
            // The ProbeBad errors make the DSL validator fail over the whole description library.
            Assert.Equal(Tormeno.Net.Desc.eValidationTestResult.Failed, validator.test(lib.DeviceLibrary));
            Assert.False(validator.ExceptionLog.Empty);
        }

        [Fact]
        public void Devices_without_the_probe_interface_are_left_out()
        {
            // Every model device has interface 20, and lookups of an absent VID or probe id return
            // null rather than throwing.
            Assert.All(lib.Devices, d => Assert.NotNull(d.Desc.getInterface(20)));
            Assert.Null(lib.getDevice(0));
            Assert.Null(lib.getProbe(ProbeFixture.cGateVid, 99));
        }
    }
}

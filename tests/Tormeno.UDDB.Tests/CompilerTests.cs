/*
 * Tests for the uddbc compiler, run in-process through Uddbc.Program.run. Each test gets its own
 * temporary root with empty src and bin folders, and Dispose deletes that root afterwards. Most
 * tests put .ifc or .dev sources into src, compile them to an image in bin with /c, and check the
 * exit code or the collected error lines. Some then validate the image with /v and load it back
 * through UDDB to inspect devices, interfaces, types and defines. One test round-trips a quoted
 * string through StringType's text form without the compiler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Tormeno.UDDB;
using Xunit;

namespace Tormeno.UDDB.Tests
{
    /// <summary>
    /// Registers the cp1251 code page once: IfcParser reads the sources in it.
    /// </summary>
    public class CodePagesFixture
    {
        public CodePagesFixture()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }
    }

    /// <summary>
    /// The class fixture registers the code pages before the first test compiles. IDisposable
    /// removes each test's temporary folders.
    /// </summary>
    public class CompilerTests : IClassFixture<CodePagesFixture>, IDisposable
    {
        /// <summary>
        /// Collects the compiler's error lines so tests can assert on the message text instead of a
        /// console.
        /// </summary>
        class Log : ErrorStream
        {
            public List<string> Lines = new List<string>();
            public void error(string text) { Lines.Add(text); }
        }

        readonly string src, bin;

        public CompilerTests()
        {
            // The GUID in "N" format gives each test instance its own root, so runs never see each
            // other's sources or images.
            var root = Path.Combine(Path.GetTempPath(), "uddb-test-" + Guid.NewGuid().ToString("N"));
            src = Path.Combine(root, "src");
            bin = Path.Combine(root, "bin");
            Directory.CreateDirectory(src);
            Directory.CreateDirectory(bin);
        }

        public void Dispose()
        {
            // The parent of src is the shared root, so one recursive delete removes both src and
            // bin.
            Directory.Delete(Path.GetDirectoryName(src), true);
        }

        /// <summary>
        /// Returns the compiler's exit code: the asserts expect 0 on success and 1 when validation
        /// rejects a file.
        /// </summary>
        int uddbc(Log log, params string[] args)
        {
            return Uddbc.Program.run(args, log);
        }

        [Fact]
        public void Compiled_image_loads_back_with_devices_interfaces_and_types()
        {
            foreach (var f in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Sources")))
                File.Copy(f, Path.Combine(src, Path.GetFileName(f)));
            var log = new Log();

            // Validation must come after compilation, because /v reads the image that /c just
            // wrote for the same language.
            Assert.Equal(0, uddbc(log, "/c", "/s:" + src, "/b:" + bin, "/l:ru"));
            Assert.Equal(0, uddbc(log, "/v", "/b:" + bin, "/l:ru"));

            var db = new UDDB();
            var info = db.load(bin, "ru");
            Assert.Equal("ru", info.lang);
            Assert.Equal(77, db.getDevice("Probe").VID);
            Assert.Equal(100, db.getInterface("Probe.Sensor").ID);

            var level = db.getProperty("Probe.Sensor.level").Type;
            Assert.Equal("Level", level.Name);
            Assert.Equal(MetaType.Integer, level.MetaType);

            var reset = db.getMethod("Probe.Sensor.reset");
            Assert.Equal("u8", reset.ReturnedType.Name);
            Assert.Equal("Level", reset.Args["limit"].Name);

            // A method without arguments does not cut off the elements after it.
            Assert.Equal(0, db.getMethod("Probe.Sensor.ping").Args.Count);
            // The device holds a copy of the interface: its define keeps its values in the image.
            var start = db.getInterface("Probe.Sensor").getDefine("start").Instance.String;
            Assert.Contains("a:5", start);
            Assert.Contains("b:300", start);
        }

        [Fact]
        public void Type_named_with_its_own_interface_and_define_set_from_a_define_load_back()
        {
            // limits.ifc: "typedef Limits.Base Level" comes before Base, and "start" is set to "$limit".
            foreach (var f in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Sources")))
                File.Copy(f, Path.Combine(src, Path.GetFileName(f)));
            var log = new Log();

            Assert.Equal(0, uddbc(log, "/c", "/s:" + src, "/b:" + bin, "/l:ru"));
            Assert.Equal(0, uddbc(log, "/v", "/b:" + bin, "/l:ru"));

            var db = new UDDB();
            db.load(bin, "ru");
            Assert.Equal(300, db.getInterface("Station.Limits").getDefine("start").Instance.Integer);
        }

        [Fact]
        public void String_with_a_quote_reads_back_from_its_text_form()
        {
            var type = new StringType();
            var value = type.instantiate();
            value.String = "say \"hi\"";
            var text = new Tormeno.UDDB.Libs.StringStream();
            Assert.True(type.serialize(text, value));

            var back = type.instantiate();
            Assert.True(type.deserialize(back, new Tormeno.UDDB.Libs.StringStream(text.ToString(), null)));
            Assert.Equal("say \"hi\"", back.String);
        }

        [Fact]
        public void Equal_title_and_description_of_a_device_is_collected()
        {
            File.WriteAllText(Path.Combine(src, "pad.dev"),
                "device Pad\n{\n    id = 3\n    version = 1\n    title = \"Pad\"\n    desc = \"Pad\"\n}\n");
            var collector = new AnalyzerCollector();
            // The collector is registered statically on Analyzer, so it sees every compilation
            // until it is unregistered.
            Analyzer.registerCollector(collector);
            try
            {
                Assert.Equal(0, uddbc(new Log(), "/c", "/s:" + src, "/b:" + bin, "/l:ru"));
            }
            finally
            {
                // Unregistering in finally stops later tests from feeding this collector, even
                // when the compile throws.
                Analyzer.registerCollector(null);
            }

            var records = new List<AnalyzerCollector.Record>();
            // Records are grouped per device, so they are flattened before the predicate search.
            foreach (var d in collector.RecordsByDevice)
                records.AddRange(d.Value);
            Assert.Contains(records, r => r.Action == AnalyzerCollector.eAction.TitleAndDescEqual && r.Meta == MetaType.Device && r.Device == "Pad");
        }

        [Fact]
        public void Source_error_is_reported_with_its_line_and_writes_no_image()
        {
            // The misspelled keyword "propertee" sits on the fourth line: interface, brace, id,
            // then propertee.
            File.WriteAllText(Path.Combine(src, "bad.ifc"), "interface Bad\n{\n    id = 5\n    propertee u8 x\n}\n");
            var log = new Log();

            uddbc(log, "/c", "/s:" + src, "/b:" + bin, "/l:ru");

            Assert.Contains(log.Lines, l => l.Contains("строке: 4") && l.Contains("propertee"));
            Assert.False(File.Exists(UDDB.getImageName(bin, "ru")));
        }

        [Fact]
        public void Comments_keep_the_line_count_and_an_empty_block_comment_closes()
        {
            File.WriteAllText(Path.Combine(src, "bad.ifc"),
                "interface Bad\n{\n    // note\n    /*\n    */\n    id = 5 /**/\n    propertee u8 x\n}\n");
            var log = new Log();

            uddbc(log, "/c", "/s:" + src, "/b:" + bin, "/l:ru");

            Assert.Contains(log.Lines, l => l.Contains("строке: 7") && l.Contains("propertee"));
        }

        [Fact]
        public void Validation_fails_on_a_file_that_is_not_an_image()
        {
            // Plain text at the exact image path makes /v find a file that cannot be read as an
            // image.
            File.WriteAllText(UDDB.getImageName(bin, "ru"), "not an image");

            Assert.Equal(1, uddbc(new Log(), "/v", "/b:" + bin, "/l:ru"));
        }
    }
}

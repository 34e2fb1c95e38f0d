using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Tormeno.Net.Desc;
using Tormeno.Net.Desc.Profile;
using Tormeno.UDDB;
using Instance = Tormeno.Net.Desc.Instance;

namespace ElbeBex.UrbNet.Tests
{
    /// <summary>
    /// Compiles 027's device descriptions (uddb/) once and opens them as 030's device library, so
    /// the tests fill the DTOs from instances of the described types.
    /// </summary>
    [Xunit.CollectionDefinition("uddb")]
    public class UddbCollection : Xunit.ICollectionFixture<UddbFixture>
    {
    }

    public class UddbFixture : IDisposable
    {
        /// <summary>
        /// A complex whose configuration profile (CFG.Repository, CID 1300) holds an ILS channel's
        /// limits and a DME kit's settings, the record types 027's drivers keep in a config set.
        /// </summary>
        public const int cComplexCid = 1300;

        const string cComplexDevice = @"device CfgComplexSample
{
    id = 1300
    vid = 1300
    cid = 1300
    version = 1.0
    interface URB
    interface CFG
    define CFG.Repository Profile
    {
        id = 1
        cid = 1300
        rid = 0
        version = 1
        file.array_length = 2
        file[0].id = ""ANT_ARRAY_LDA0""
        file[0].title = ""Channels/Channel 0""
        file[0].param_name = ""ant0""
        file[0].dir_list = ""34""
        file[0].type = ""MonDevILS2.ChannelLimits""
        file[0].reload = 0
        file[0].weak = 0
        file[1].id = ""KIT1""
        file[1].title = ""Kits/Kit 1""
        file[1].param_name = ""kit1""
        file[1].dir_list = ""2""
        file[1].type = ""CDME.KitParam""
        file[1].reload = 1
        file[1].weak = 0
    }
}
";

        readonly string bin;

        public UddbFixture()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            bin = Path.Combine(Path.GetTempPath(), "urbnet-tests-" + Guid.NewGuid().ToString("N"));
            var src = Path.Combine(bin, "src");
            Directory.CreateDirectory(src);
            foreach (var f in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "uddb")))
                File.Copy(f, Path.Combine(src, Path.GetFileName(f)));
            File.WriteAllText(Path.Combine(src, "CfgComplexSample.dev"), cComplexDevice, Encoding.GetEncoding(1251));
            new Compiler().compile(src, bin, new List<string> { "ru" }, new List<string>(), new List<string>());
            var db = new UDDB();
            db.load(bin, "ru");
            Library = new DeviceLibrary(db);
            ProfileManager.Instance.Library = Library;
            ProfileManager.Instance.registerProfile(new ConfigProfileManager());
        }

        public iDeviceLibrary Library { get; }

        /// <summary>
        /// A new instance of a described type: "IFC.Type" or "Device.Type" (the device's own types).
        /// </summary>
        public Instance Create(string fullName)
        {
            var type = Library.getType(fullName) ?? throw new ArgumentException("No type " + fullName);
            return type.instantiate();
        }

        public void Dispose()
        {
            Directory.Delete(bin, true);
        }
    }
}

/*
 * Checks the GSPN-1 RCU links in two ways: that MEF's attributed model exports the device and tool
 * links under the DeviceBrowser.IDeviceAppLink and View.IToolLink contracts, and that the device
 * link's CheckDevice answers from both the user's permission and the device's vid. The second test
 * builds the link without running its constructor and sets only its private _auth field. Its
 * AuthService keeps its store in a fresh temp folder, which the finally block deletes.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using ElbeBex.Core;
using ElbeBex.UrbNet;
using Xunit;
using Tests.Shared;

namespace ElbeBex.Gspn1Rcu.Tests
{
    public class Gspn1DeviceLinkTests
    {
        static DeviceInfo Device(int vid)
        {
            var info = new DeviceInfo("device");
            // Vid is set by reflection. SetValue reaches the property's setter even when that
            // setter is not public.
            typeof(DeviceInfo).GetProperty(nameof(DeviceInfo.Vid)).SetValue(info, vid);
            return info;
        }

        [Fact]
        public void Device_and_tool_links_are_exported_to_the_shell()
        {
            var catalog = new TypeCatalog(typeof(Gspn1DeviceLink), typeof(Gspn1ToolLink));
            // The contract names come from each part's export definitions. They are compared with
            // the names AttributedModelServices derives from the two interface types.
            var contracts = catalog.Parts.SelectMany(p => p.ExportDefinitions).Select(e => e.ContractName).ToArray();

            Assert.Contains(AttributedModelServices.GetContractName(typeof(DeviceBrowser.IDeviceAppLink)), contracts);
            Assert.Contains(AttributedModelServices.GetContractName(typeof(View.IToolLink)), contracts);
        }

        /// <summary>
        /// The link's constructor merges its icons into the WPF application, which does not run
        /// here: the link is made without it and given the user service it checks.
        /// </summary>
        [Fact]
        public void Device_link_accepts_a_GSPN1_device_and_refuses_another()
        {
            var folder = Path.Combine(Path.GetTempPath(), "gspn1-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                using var auth = new AuthService(new AuthRepository(new TestAppInfo(folder)), new UserPermission[] { new OpenGspn1RcuPermission() });
                // GetUninitializedObject leaves every field at its default, so _auth is the only
                // field that holds a value.
                var link = (Gspn1DeviceLink)RuntimeHelpers.GetUninitializedObject(typeof(Gspn1DeviceLink));
                typeof(Gspn1DeviceLink).GetField("_auth", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(link, auth);

                // The guest does not hold the permission.
                Assert.False(link.CheckDevice(Device(0x1020)));

                // Once root is logged in, the permission check passes and the vid alone decides:
                // 0x1020 is accepted and 0x1021 refused.
                auth.ForceLogin(AuthService.RootUserName);
                Assert.True(link.CheckDevice(Device(0x1020)));
                Assert.False(link.CheckDevice(Device(0x1021)));
            }
            finally
            {
                // The using declaration disposes auth at the end of the try block, which is before
                // this delete runs.
                Directory.Delete(folder, true);
            }
        }
    }
}

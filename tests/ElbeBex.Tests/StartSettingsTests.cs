/*
 * Checks that the serial number from the first start is kept. Two settings providers over the same
 * temporary folder load the net settings with different generators, and the second load still
 * returns the first value.
 */
using System;
using System.IO;
using ElbeBex.Core;
using Xunit;

namespace ElbeBex.Tests
{
    public class StartSettingsTests
    {
        [Fact]
        public void TheSerialNumberMadeAtTheFirstStartIsTheOneTheNextStartReads()
        {
            var folder = Path.Combine(Path.GetTempPath(), "start-settings-" + System.Guid.NewGuid().ToString("N"));
            try
            {
                // Each call builds a new provider chain, so the second load can only see what the
                // first one stored in the folder.
                IUserSettingsProvider Settings() => new UserSettingProvider(new SettingsProvider(new CustomFolderSettingsStorage(folder)), null);
                var first = StartSettings.LoadNetSettings(Settings(), () => 1234);
                var next = StartSettings.LoadNetSettings(Settings(), () => 5678);
                Assert.Equal(1234u, first.SerialNumber);
                Assert.Equal(1234u, next.SerialNumber);
            }
            finally
            {
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }
    }
}

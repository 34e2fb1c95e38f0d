/*
 * Adds a titled, typed profile to JSON file storage, stores a section in it, lists it, and loads
 * it again through a second storage over the same folder. This shows the section was written to
 * disk.
 */
using System.IO;
using System.Linq;
using CommonKit.Configuration;
using ElbeBex.Core.Config;
using ElbeBex.Core.Profiles.JsonFileStorage;
using Xunit;

namespace CommonKit.Tests
{
    public class ProfileTests
    {
        /// <summary>
        /// The section name "PanelProfile" is passed to the base constructor, and validation
        /// accepts any value.
        /// </summary>
        public class PanelProfile : ExtendedConfig
        {
            public PanelProfile() : base("PanelProfile") { }

            public bool IsVisible { get; set; }

            public override void InternalValidate() { }
        }

        [Fact]
        public void AJsonProfileIsAddedSavedAndLoaded()
        {
            using var folder = new TempFolder();
            var storage = new JsonFileProfileStorage(folder.Path);
            var profile = storage.Add("Night shift", "rcu");
            profile.Set(new PanelProfile { IsVisible = true });

            var listed = storage.Profiles.Single();
            Assert.Equal("Night shift", listed.Info.Title);
            Assert.Equal("rcu", listed.Info.Type);

            // A fresh storage finds the profile by its Id alone, so nothing is carried over in
            // memory.
            var loaded = new JsonFileProfileStorage(folder.Path).Load(profile.Info.Id);
            Assert.True(loaded.Get<PanelProfile>().IsVisible);

            // A path with no file behind it throws FileNotFoundException, and the message starts
            // with the given Russian text.
            var missing = Assert.Throws<FileNotFoundException>(() => storage.Load(Path.Combine(folder.Path, "none.json")));
            Assert.StartsWith("Файл профайла", missing.Message);
        }
    }
}

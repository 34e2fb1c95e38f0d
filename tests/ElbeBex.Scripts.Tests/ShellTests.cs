/*
 * Checks that ShellViewModel, built on a JSON profile storage, activates the tab whose Id matches
 * the saved SelectedTab. It writes the selection back only when it is deactivated with close set.
 */
using System;
using System.IO;
using System.Linq;
using Caliburn.Micro;
using ElbeBex.Core.Config;
using ElbeBex.Core.Profiles.JsonFileStorage;
using Xunit;

namespace ElbeBex.Scripts.Tests
{
  public class ShellTests : IDisposable
  {
    readonly string folder = Path.Combine(Path.GetTempPath(), "scripts-tests-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
      try { Directory.Delete(folder, true); } catch { }
    }

    class Tab : Screen, ITabContent
    {
      public Tab(string id) { Id = id; }
      public string Id { get; }
      public string IconName => null;
    }

    [Fact]
    public void The_shell_reselects_the_remembered_tab_of_its_default_profile_and_saves_the_selection_on_close()
    {
      var storage = new JsonFileProfileStorage(folder);
      // The selection is saved before the shell is created, so that activation can find it.
      storage.Add("profile", "v1").Set(new ShellViewModelConfig { SelectedTab = "b" });
      var shell = new ShellViewModel(storage, new EventAggregator());
      Tab a = new Tab("a"), b = new Tab("b");
      shell.Tabs.Items.AddRange(new[] { a, b });

      ((IActivate)shell).Activate();
      Assert.Same(b, shell.Tabs.ActiveItem);

      shell.SelectTab(a);
      ((IDeactivate)shell).Deactivate(false);
      // Deactivating without closing leaves the stored value at "b".
      Assert.Equal("b", Saved(storage));
      ((IDeactivate)shell).Deactivate(true);
      // Closing stores the tab selected at that moment.
      Assert.Equal("a", Saved(storage));
    }

    static string Saved(JsonFileProfileStorage storage)
    {
      // Single throws unless exactly one profile has this title and type.
      return storage.Profiles.Single(p => p.Info.Title == "profile" && p.Info.Type == "v1").Get<ShellViewModelConfig>().SelectedTab;
    }
  }
}

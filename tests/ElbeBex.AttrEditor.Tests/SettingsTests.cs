using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Caliburn.Micro;
using ElbeBex.Core;
using Xunit;

namespace ElbeBex.AttrEditor.Tests
{
    /// <summary>
    /// Favourites and open items are kept per device VID when the editor closes. The window model's
    /// constructors and Init reach WPF (CollectionViewSource, UrbNetService), so the model is made
    /// without a constructor and given the fields Init would have set; the restore half of Init
    /// (matching saved names and types, pinning in Order) is followed through the code.
    /// </summary>
    public class SettingsTests
    {
        class Store : IUserSettingsProvider
        {
            public object All;
            public T GetAllUserSetting<T>(bool secure = false) where T : new() => (T)All;
            public T GetCurentUserSetting<T>(bool secure = false) where T : new() => default;
            public void SetAllUserSetting<T>(T value, bool secure = false) where T : new() => All = value;
            public void SetCurentUserSetting<T>(T value, bool secure = false) where T : new() { }
        }

        static void Set(object o, string field, object value) =>
            typeof(AttrEditorWindowViewModel).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);

        [Fact]
        public void Closing_saves_favourites_and_open_items_under_the_device_vid_and_keeps_other_vids()
        {
            var other = new AttrEditorElementSettings();
            var store = new Store { All = new AttrEditorSettings { { 7, other }, { 13, new AttrEditorElementSettings() } } };
            var vm = (AttrEditorWindowViewModel)RuntimeHelpers.GetUninitializedObject(typeof(AttrEditorWindowViewModel));
            Set(vm, "_settings", store);
            Set(vm, "_devVid", 13);
            var name = new AttrPropertyViewModel { Name = "name", ElementType = ElementType.Property };
            var mode = new AttrPropertyViewModel { Name = "mode", ElementType = ElementType.Property };
            vm.BrowsedItems = new BindableCollection<AttrElementBase> { name, mode };
            vm.Favorites = new BindableCollection<AttrElementBase> { mode };
            vm.EditedItems = new BindableCollection<AttrElementBase> { name, mode };

            typeof(AttrEditorWindowViewModel).GetMethod("SaveViewSettings", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(vm, null);

            var saved = (AttrEditorSettings)store.All;
            Assert.Same(other, saved[7]);
            Assert.Equal(new[] { "mode" }, saved[13].FavProps);
            Assert.Empty(saved[13].FavMethods);
            Assert.Equal(new[] { ("name", 0), ("mode", 1) }, saved[13].EditedLastTime.Select(e => (e.Name, e.Order)));
            Assert.All(saved[13].EditedLastTime, e => Assert.Equal(ElementType.Property, e.Type));
        }
    }
}

using Caliburn.Micro.Tests.Views;
using Xunit;

namespace Caliburn.Micro.Tests.Views
{
    // Models and views named as a WPF part names them; plain classes, so that the lookup loads no WPF type.
    public class ScriptListViewModel
    {
    }

    public class ScriptListView
    {
    }

    public class RunningListViewModel : ScriptListViewModel
    {
    }
}

namespace Caliburn.Micro.Tests.Views.ScriptList
{
    public class Configure
    {
    }

    public class Progress
    {
    }
}

namespace Caliburn.Micro.Tests
{
    public class ViewLocatorTests
    {
        private static System.Type Find(System.Type model, object context) => ViewLocator.FindViewType(model, context, _ => true);

        [Fact]
        public void A_context_picks_the_view_named_after_the_model_and_the_context()
        {
            Assert.Equal(typeof(Views.ScriptList.Configure), Find(typeof(ScriptListViewModel), "Configure"));
            Assert.Equal(typeof(Views.ScriptList.Progress), Find(typeof(ScriptListViewModel), "Progress"));
            Assert.Equal(typeof(ScriptListView), Find(typeof(ScriptListViewModel), null));
            // A model without views of its own is shown by its base's view for the same context.
            Assert.Equal(typeof(Views.ScriptList.Progress), Find(typeof(RunningListViewModel), "Progress"));
            // A context that has no view does not fall back to the view without context.
            Assert.Null(Find(typeof(ScriptListViewModel), "Report"));
        }
    }
}

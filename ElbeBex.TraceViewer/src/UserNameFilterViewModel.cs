/*
 * Tag filter keyed on each trace event's UserName, exported to MEF as an IFilter with a fresh
 * instance per import, while TagsFilterViewModel collects and matches the values.
 */
using System.ComponentModel.Composition;

namespace ElbeBex.TraceViewer
{
    [Export(typeof(IFilter))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    public class UserNameFilterViewModel : TagsFilterViewModel
    {
        public UserNameFilterViewModel()
        {
            DisplayName = Properties.Resources.GridViewColumn_UserName_Header;
        }

        protected override string GetTagValue(TraceEventViewModel model)
        {
            return model.UserName;
        }
    }
}

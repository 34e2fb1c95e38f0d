/*
 * Tag filter keyed on each trace event's Subject, exported to MEF as an IFilter with a fresh
 * instance per import, while TagsFilterViewModel collects and matches the values.
 */
using System.ComponentModel.Composition;

namespace ElbeBex.TraceViewer
{
    [Export(typeof(IFilter))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    class SubjectFilterViewModel : TagsFilterViewModel
    {
        public SubjectFilterViewModel()
        {
            DisplayName = Properties.Resources.GridViewColumn_Subject_Header;
        }

        protected override string GetTagValue(TraceEventViewModel model)
        {
            return model.Subject;
        }
    }
}

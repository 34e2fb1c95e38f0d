/*
 * Tag filter keyed on each trace event's Object, exported to MEF as an IFilter with a fresh
 * instance per import, while TagsFilterViewModel collects and matches the values.
 */
using System.ComponentModel.Composition;

namespace ElbeBex.TraceViewer
{
    [Export(typeof(IFilter))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    public class ObjectFilterViewModel : TagsFilterViewModel
    {
        public ObjectFilterViewModel()
        {
            DisplayName = Properties.Resources.GridViewColumn_Object_Header;
        }

        protected override string GetTagValue(TraceEventViewModel model)
        {
            return model.Object;
        }
    }
}

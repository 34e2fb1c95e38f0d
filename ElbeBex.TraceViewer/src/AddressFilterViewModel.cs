/*
 * Tag filter keyed on each trace event's Address, exported to MEF as an IFilter with a fresh
 * instance per import, while TagsFilterViewModel collects and matches the values.
 */
using System.ComponentModel.Composition;

namespace ElbeBex.TraceViewer
{
    [Export(typeof(IFilter))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    public class AddressFilterViewModel : TagsFilterViewModel
    {
        public AddressFilterViewModel()
        {
            DisplayName = Properties.Resources.GridViewColumn_Address_Header;
        }

        protected override string GetTagValue(TraceEventViewModel model)
        {
            return model.Address;
        }
    }
}

/*
 * Tag filter whose choices are the distinct Address values seen in trace events. It is exported as
 * an IFilter, and each import gets its own instance.
 */
using System.ComponentModel.Composition;

namespace ElbeBex.DmRcu
{
  [Export(typeof (IFilter))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  public class AddressFilterViewModel : TagsFilterViewModel
  {
    public AddressFilterViewModel()
    {
      DisplayName = "Адрес";
    }

    protected override string GetTagValue(TraceEventViewModel model)
    {
      return model.Address;
    }
  }
}

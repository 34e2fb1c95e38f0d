/*
 * Tag filter whose choices are the distinct Object values seen in trace events. It is exported as
 * an IFilter, and each import gets its own instance.
 */
using System.ComponentModel.Composition;

namespace ElbeBex.DmRcu
{
  [Export(typeof (IFilter))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  public class ObjectFilterViewModel : TagsFilterViewModel
  {
    public ObjectFilterViewModel()
    {
      DisplayName = "Объект";
    }

    protected override string GetTagValue(TraceEventViewModel model)
    {
      return model.Object;
    }
  }
}

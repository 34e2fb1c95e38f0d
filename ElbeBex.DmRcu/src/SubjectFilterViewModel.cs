/*
 * Tag filter whose choices are the distinct Subject values seen in trace events. It is exported as
 * an IFilter, and each import gets its own instance, even though the class is internal.
 */
using System.ComponentModel.Composition;

namespace ElbeBex.DmRcu
{
  [Export(typeof (IFilter))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  internal class SubjectFilterViewModel : TagsFilterViewModel
  {
    public SubjectFilterViewModel()
    {
      DisplayName = "Субъект";
    }

    protected override string GetTagValue(TraceEventViewModel model)
    {
      return model.Subject;
    }
  }
}

/*
 * Subclasses the shared tag-filter control without adding any behaviour of its own.
 */
namespace ElbeBex.DmRcu
{
  public class SubjectFilterView : TagsFilterView
  {
    public SubjectFilterView()
    {
    }
  }
}

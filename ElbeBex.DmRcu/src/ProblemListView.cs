namespace ElbeBex.DmRcu
{
    /// <summary>
    /// The view of ProblemListViewModel: the layout of PorblemListView, under the name the view locator
    /// looks for.
    /// </summary>
    public class ProblemListView : PorblemListView
    {
    }
}

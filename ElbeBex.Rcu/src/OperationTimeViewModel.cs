/*
 * Declares a row collection view model that adds no members of its own.
 */
using ElbeBex.View;

namespace ElbeBex.Rcu
{
    public class OperationTimeViewModel :StateValueCollectionViewModel
    {
    }
}

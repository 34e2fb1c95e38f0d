/*
 * Passes one trace message on to every filter in a collection.
 */
using Caliburn.Micro;

namespace ElbeBex.DmRcu
{
    public static class ObservableCollectionHelper
    {
        public static void OnMessage(this IObservableCollection<IFilter> filters,TraceEventViewModel msg)
        {
            // With an empty collection, nothing happens.
            foreach (var filter in filters)
            {
                filter.OnMessage(msg);
            }
        }
    }
}

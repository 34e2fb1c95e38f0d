/*
 * Base for table rows; each row decides whether it matches the normalized filter text.
 */
using Caliburn.Micro;

namespace ElbeBex.Mds
{
    public abstract class TableItemViewModel : PropertyChangedBase
    {
        protected TableItemViewModel()
        {
        }

        public abstract bool Filter(string value);
    }
}

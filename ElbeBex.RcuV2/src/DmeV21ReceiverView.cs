using System.Windows;
using System.Windows.Controls;

namespace ElbeBex.RcuV2
{
    /// <summary>
    /// Представление таблица параметров приемника
    /// </summary>
    public class DmeV21ReceiverView : ExtendedGridView
    {
        /// <summary>
        /// Grid view for the receiver parameter table; all behaviour comes from ExtendedGridView.
        /// </summary>
        public DmeV21ReceiverView()
        {
        }

    }
}

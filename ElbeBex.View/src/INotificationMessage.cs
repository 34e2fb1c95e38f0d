/*
 * Caliburn screen used as a notification message, carrying an arbitrary Tag.
 */
using Caliburn.Micro;

namespace ElbeBex.View
{
    public interface INotificationMessage: IScreen
    {
        object Tag { get; set; }
    }
}

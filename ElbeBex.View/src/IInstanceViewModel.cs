/*
 * Eventable view model with a read-only flag, a bindable profile list, a profile setter, and
 * emptiness and header-visibility flags.
 */
using System.Windows;
using Caliburn.Micro;
using ElbeBex.View;
using ElbeBex.View.Properties;

namespace ElbeBex.View
{
    public interface IInstanceViewModel : IEventable
    {
        bool ReadOnly { get; set; }

        void SetProfile(EnumItem item);

        BindableCollection<EnumItem> Profiles { get; }

        bool IsProfilesNotEmpty { get; set; }

        bool IsHeaderVisible { get; set; }
    }
}

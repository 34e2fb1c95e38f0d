/*
 * Window model for the control center that stores the window manager, auth, host and settings
 * services passed in by the link classes and sets the window title. Both Init overloads return an
 * already completed task, so the tasks the links start finish at once.
 */
using System.Threading.Tasks;
using Net.Services;
using ElbeBex.Core;
using ElbeBex.View;
using IWindowManager = Caliburn.Micro.IWindowManager;

namespace ElbeBex.Gspn1Rcu
{
    internal class GspnWindowViewModel : ScreenWithEvents
    {
        private IAuthService _auth;
        private IUrbHost _host;
        private IUserSettingsProvider _settings;
        private IWindowManager _windowManager;

        public GspnWindowViewModel(IWindowManager windowManager, IAuthService auth, IUrbHost host, IUserSettingsProvider settings)
        {
            _windowManager = windowManager;
            _auth = auth;
            _host = host;
            _settings = settings;

            DisplayName = "Центр управления ГСПН-1";
        }

        public Task Init(string virtualPath)
        {
            return Task.CompletedTask;
        }

        public Task Init()
        {
            return Task.CompletedTask;
        }
    }
}

/*
 * Represents one group tile: the constructor builds an ObjectBaseViewModel child for each item of
 * the group and a ControlPanelViewModel for the group as a whole. This view model and its control
 * panel are both subscribed to the group's state stream, with the subscriptions tied to the cancel
 * token passed in. Init awaits Init of each child widget in turn and then marks itself
 * initialised, and Dispose releases the control panel before the children.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Net.Services.DmV4;
using ElbeBex.Core;

namespace ElbeBex.DmRcu
{
    /// <summary>
    /// Модель группы
    /// </summary>
    public class GroupViewModel : TileViewModel, IWidget, IObserver<GroupArgs>
    {
        private readonly IWindowManager _windowManager;
        private readonly IAuthService _authService;
        private readonly IDm734Group _group;

        private string _lockedControlMessage;
        private bool _isLockedControlMessage;

        public GroupStatusViewModel GroupStatus { get; } = new GroupStatusViewModel();

        /// <summary>
        /// Подготавливает модель к работе
        /// </summary>
        /// <param name="windowManager"></param>
        /// <param name="authService"></param>
        /// <param name="group">Группа объектов</param>
        /// <param name="cancel"></param>
        public GroupViewModel(IWindowManager windowManager, IAuthService authService, IDm734Group group, CancellationToken cancel)
        {
            _windowManager = windowManager;
            _authService = authService;
            _group = group;

            DisplayName = _group.DisplayName;
            CanGoToMe = true;

            // The group id is stored in its string form.
            Id = _group.Id.ToString();

            // Each child gets the same cancel token, so one cancellation reaches the subscriptions
            // of this group and of all its objects.
            foreach (var item in _group.Items)
            {
                ActivateItem(new ObjectBaseViewModel(_windowManager, authService, item, cancel));
            }

            Control = new ControlPanelViewModel(_windowManager, authService, _group);

            // The group's updates reach Control through the second subscription; both use the
            // cancel token given to the constructor.
            _group.State.Subscribe(this, cancel);
            _group.State.Subscribe(Control, cancel);
        }

        public string LockedControlMessage
        {
            get => _lockedControlMessage;
            set
            {
                // Change notification is raised only when the value differs;
                // IsLockedControlMessage follows the same rule.
                if (value == _lockedControlMessage) return;
                _lockedControlMessage = value;
                NotifyOfPropertyChange(() => LockedControlMessage);
            }
        }

        public bool IsLockedControlMessage
        {
            get => _isLockedControlMessage;
            set
            {
                if (value == _isLockedControlMessage) return;
                _isLockedControlMessage = value;
                NotifyOfPropertyChange(() => IsLockedControlMessage);
            }
        }

        public sealed override void ActivateItem(TileViewModel item)
        {
            base.ActivateItem(item);
        }

        public ControlPanelViewModel Control { get; set; }

        public bool IsVisible { get; set; }

        /// <summary>
        /// Описатель инициализации
        /// </summary>
        /// <param name="cancelToken"></param>
        /// <returns></returns>
        public async Task<bool> Init(CancellationToken cancelToken)
        {
            // Children are initialised one after another; if a child's Init throws, the exception
            // leaves this method and IsInit stays false.
            foreach (var widget in Items)
            {
                if (widget is IWidget)
                    await (widget as IWidget).Init(cancelToken);
            }
            IsInit = true;
            // The result is always true once every child has finished.
            return await Task.FromResult(true);
        }

        public bool IsInit { get; set; }

        public void Dispose()
        {
            // The control panel is released before the object tiles.
            Control?.Dispose();
            foreach (var vm in Items)
            {
                (vm as IWidget)?.Dispose();
            }
        }


        public void OnNext(GroupArgs value)
        {
        }

        public void OnError(System.Exception error)
        {
        }

        public void OnCompleted()
        {
        }
    }
}

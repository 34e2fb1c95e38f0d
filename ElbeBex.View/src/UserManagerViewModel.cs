/*
 * Manages user accounts in a settings section that is exported through MEF, with a new instance
 * for each import. The constructor checks the open-settings permission and loads every account as
 * an EditUserViewModel, and AddUser appends an unsaved NewUserViewModel. Selecting a user controls
 * whether the editor is visible and whether deletion is allowed; deletion stays off for the
 * signed-in account. Delete and Save call the auth service right away and then rebuild the whole
 * list, which leaves SaveSettings with nothing to do.
 */
namespace ElbeBex.View
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Threading.Tasks;

    using Caliburn.Micro;

    using ElbeBex.Core;

    /// <summary>
    /// ViewModel для управления учетными записями.
    /// </summary>
    [Export(typeof(ISettingsSectionViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class UserManagerViewModel : Conductor<UserViewModelBase>.Collection.OneActive, ISettingsSectionViewModel
    {
        #region Fields

        /// <summary>
        /// Сервис аутентификации.
        /// </summary>
        private readonly IAuthService _authService;

        /// <summary>
        /// Менеджер окон.
        /// </summary>
        private readonly IWindowManager _windowManager;

        /// <summary>
        /// Выбранный пользователь.
        /// </summary>
        private UserViewModelBase _selectedUser;

        /// <summary>
        /// Признак, что редактор администрирования включен.
        /// </summary>
        private bool _isEditorVisible;

        /// <summary>
        /// Признак, что администрирование доступно.
        /// </summary>
        private bool _isAvalable;

        /// <summary>
        /// Признак, что можно удалять пользователя.
        /// </summary>
        private bool _canDelete;

        #endregion

        /// <summary>
        /// Создает экземпляр <see cref="UserManagerViewModel"/>.
        /// </summary>
        /// <param name="authService">Сервис авторизации.</param>
        /// <param name="windowManager">Менеджер окон.</param>
        [ImportingConstructor]
        public UserManagerViewModel(IAuthService authService, IWindowManager windowManager)
        {
            this._windowManager = windowManager;
            _authService = authService;
            // The section is available to whoever may open the settings it belongs to.
            IsAvalable = _authService.Accept(OpenSettingsPermission.ID);
            RefreshUserList();
        }

        /// <summary>
        /// Rebuilds Items from scratch with new instances for every stored account. Any
        /// NewUserViewModel that has not been saved is dropped.
        /// </summary>
        private void RefreshUserList()
        {
            Items.Clear();
            Items.AddRange(_authService.GetAllUsers().Select(a => new EditUserViewModel(a)));
        }

        /// <summary>
        /// Выбранный пользователь.
        /// </summary>
        public UserViewModelBase SelectedUser
        {
            get { return _selectedUser; }
            set
            {
                if (Equals(value, _selectedUser))
                {
                    return;
                }

                _selectedUser = value;
                // The editor panel is visible exactly when a user is selected.
                IsEditorVisible = _selectedUser != null;

                if (_selectedUser == null)
                {
                    CanDelete = false;
                }
                else
                {
                    // Comparing user names blocks deleting the signed-in account. For example,
                    // when signed in as admin, selecting admin gives false and selecting any other
                    // name gives true.
                    CanDelete = _authService.CurrentUser.UserName!= _selectedUser.UserName;
                }

                NotifyOfPropertyChange(() => SelectedUser);
            }
        }

        /// <summary>
        /// Отображаемое имя.
        /// </summary>
        public override string DisplayName
        {
            // The title always comes from resources, and the empty setter makes assignments from
            // the conductor or elsewhere have no effect.
            get { return Properties.Resources.UserManagerViewModel_DisplayName_Users; }
            set
            {
                // не используется.    
            }
        }

        /// <summary>
        /// Признак, что панель редактирования включена.
        /// </summary>
        public bool IsEditorVisible
        {
            get { return _isEditorVisible; }
            set
            {
                if (value.Equals(_isEditorVisible))
                {
                    return;
                }

                _isEditorVisible = value;
                NotifyOfPropertyChange(() => IsEditorVisible);
            }
        }

        /// <summary>
        /// Порядок этого контрола.
        /// </summary>
        public int OrderIndex
        {
            // This fixed position is lower than the language section's 4.
            get { return 3; }
        }

        /// <summary>
        /// Идентификатор контрола.
        /// </summary>
        public string Id
        {
            get { return "userManager"; }
        }

        /// <summary>
        /// Должен ли контрол быть доступен.
        /// </summary>
        public bool IsAvalable
        {
            get { return _isAvalable; }
            private set
            {
                if (value.Equals(_isAvalable))
                {
                    return;
                }

                _isAvalable = value;
                NotifyOfPropertyChange(() => IsAvalable);
            }
        }

        /// <summary>
        /// Добавляет пользователя.
        /// </summary>
        public void AddUser()
        {
            // The new entry exists only in Items until Save routes it to SaveNew. Selecting it
            // shows the editor at once.
            var newUser = new NewUserViewModel();
            Items.Add(newUser);
            SelectedUser = newUser;
        }

        /// <summary>
        /// Можно ли позволить удалять пользователя.
        /// </summary>
        public bool CanDelete
        {
            // Caliburn's Can-prefix convention ties this property to the Delete action, so the
            // bound control is enabled or disabled with it.
            get { return _canDelete; }
            set
            {
                if  (value.Equals(_canDelete))
                {
                    return;
                }

                _canDelete = value;
                NotifyOfPropertyChange(() => CanDelete);
            }
        }

        /// <summary>
        /// Удаляет пользователя.
        /// </summary>
        /// <param name="user">Пользователь.</param>
        public void Delete(UserViewModelBase user)
        {
            // Checked again so that a direct call still cannot remove a user when deletion is not
            // allowed.
            if (!CanDelete)
            {
                return;
            }

            // The question includes the user's display name. Answering No leaves everything
            // unchanged.
            if (_windowManager.AskUserYesNo(Properties.Resources.UserManagerViewModel_Delete_Delete_User, string.Format(Properties.Resources.UserManagerViewModel_Delete_Delete_User_Message, user.DisplayName), MessageBoxIconType.Question))
            {
                try
                {
                    // Removes the user by name and then reloads the list from the service. If
                    // removal throws, the list is not reloaded and the error is shown.
                    _authService.RemoveUser(user.UserName);
                    RefreshUserList();
                }
                catch (Exception exception)
                {
                    _windowManager.ShowError(Properties.Resources.UserManagerViewModel_Delete_Delete_User, Properties.Resources.UserManagerViewModel_Delete_Delete_User_Error, exception);
                }
            }
        }

        /// <summary>
        /// Сохраняет пользователя.
        /// </summary>
        /// <param name="user">Пользователь.</param>
        public void Save(UserViewModelBase user)
        {
            // Dispatches on the runtime type. A view-model of any other type derived from
            // UserViewModelBase is not saved.
            var editUserModel = user as EditUserViewModel;
            if (editUserModel != null)
            {
                SaveExist(editUserModel);
            }

            var newUserModel = user as NewUserViewModel;
            if (newUserModel != null)
            {
                SaveNew(newUserModel);
            }
        }

        /// <summary>
        /// Сохранить нового польователя.
        /// </summary>
        /// <param name="user">Пользователь.</param>
        public void SaveNew(NewUserViewModel user)
        {
            try
            {
                var userInfo = user.GetUserInfo();
                // The password is passed to the service separately from the user info.
                _authService.AddUser(userInfo, user.Password);
                // The flags and the plain-text password are cleared only after the service accepts
                // the user. On failure they remain, so the entry stays pending and can be saved
                // again.
                user.IsPasswodChanged = false;
                user.Password = null;
                user.HasChanges = false;

                RefreshUserList();
            }
            catch (Exception ex)
            {
                // Only the exception message is shown, and the entry keeps its unsaved edits.
                IoC.Get<IWindowManager>().ShowError(Properties.Resources.UserManagerViewModel_SaveNew_AddUserError_, ex.Message);
                return;
            }
        }

        /// <summary>
        /// Сохранить существующего пользователя.
        /// </summary>
        /// <param name="user">Пользователь.</param>
        public void SaveExist(EditUserViewModel user)
        {
            try
            {
                var userInfo = user.GetUserInfo();
                // The user info is updated first. If that call throws, the password change below
                // is skipped and the edit flags stay set.
                _authService.UpdateUser(userInfo);
                if (user.IsPasswodChanged)
                {
                    // The password is sent only when it was edited, so an unchanged password field
                    // is never written.
                    _authService.ChangeUserPassword(userInfo.UserName, user.Password);
                }

                user.IsPasswodChanged = false;
                user.Password = null;
                user.HasChanges = false;
                RefreshUserList();
            }
            catch (Exception ex)
            {
                IoC.Get<IWindowManager>().ShowError(Properties.Resources.UserManagerViewModel_SaveExist_Save_User_Error_, ex.Message);
                return;
            }
        }

        /// <summary>
        /// Сохраняет текущие настройки.
        /// </summary>
        /// <returns>Задача.</returns>
        public Task SaveSettings()
        {
            // Returns a task that does nothing, because Save and Delete have already written each
            // change to the auth service.
            return Task.Factory.StartNew(() => {});
        }
    }
}

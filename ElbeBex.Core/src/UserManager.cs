/*
 * Keeps user accounts and access permissions in memory, guarded by one lock. The constructor loads
 * accounts once from the settings provider under the key 'acc', or builds a default root and guest
 * pair when the provider returns null. Accounts are written back only by Dispose. Permissions are
 * registered at runtime and are not saved; each registration also goes into root's permission set,
 * which is saved with the accounts. The current login starts as guest. Switching it publishes an
 * old/new pair on OnAccountChanged after the lock is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using NLog;
using ElbeBex.Core.Common;
using ElbeBex.Core.Extentions;

namespace ElbeBex.Core
{
	/// <summary>
	/// Настройки аккаунтов
	/// </summary>
	public class UserManagerSettings
	{
		/// <summary>
		/// Настройки аккаунтов
		/// </summary>
		public Dictionary<string, UserAccountSettings> Accounts { get; set; }
	}

	/// <summary>
	/// Настройки аккаунта
	/// </summary>
	public class UserAccountSettings
	{
		/// <summary>
		/// Группа, к которой принадлежит пользователь
		/// </summary>
		public string GroupTitle { get; set; }

		/// <summary>
		/// Отображаемое имя пользователя
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Информация о пользователе
		/// </summary>
		public string Info { get; set; }

		/// <summary>
		/// Хэш MD5 пароля
		/// </summary>
		public Guid PasswordHash { get; set; }

		/// <summary>
		/// Разрешения пользователя
		/// </summary>
		public SortedSet<string> Permissions { get; set; }
	}

	/// <summary>
	/// Менеджер аккаунтов пользователей
	/// </summary>
	public class UserManager : IUserManager, IDisposable
	{
		private const string RootSettingName = "acc";

		private readonly Logger _logger = LogManager.GetCurrentClassLogger();
		private readonly object _sync = new object();
		private readonly ISettingsProvider _settingsProvider;

		/// <summary>
		/// Login to mutable settings. This dictionary itself is what InternalSaveSettings hands to
		/// the provider, so edits made here are what gets saved.
		/// </summary>
		private readonly Dictionary<string, UserAccountSettings> _accounts = new Dictionary<string, UserAccountSettings>();
		/// <summary>
		/// Lives only in memory and starts empty on each construction. Permission IDs kept in saved
		/// accounts count for the check methods only after they are registered again.
		/// </summary>
		private readonly Dictionary<string, AccessPermission> _permissions = new Dictionary<string, AccessPermission>();
		/// <summary>
		/// Falls back to guest when the current account is removed.
		/// </summary>
		private string _currentUser;

		private readonly Subject<Changes<UserAccount>> _onUserChanged = new Subject<Changes<UserAccount>>();

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="settingsProvider">Провайдер настроек пользователей</param>
		public UserManager(ISettingsProvider settingsProvider)
		{
			_settingsProvider = settingsProvider;
			InternalLoadSettings(_settingsProvider);
			// Set after loading, with no password check and no change notification for this
			// initial user.
			_currentUser = "guest";
		}

		private void InternalLoadSettings(ISettingsProvider provider)
		{
             // When the provider has nothing stored, the defaults are used and reach the provider
             // only when Dispose saves.
             var settings = provider.GetSettings<UserManagerSettings>(RootSettingName, null)
                           ?? InternalCreateSettingsByDefault();
		    // Copies each loaded entry into _accounts. The settings objects themselves are kept
		    // and edited in place later.
		    settings.Accounts.ForEach(a => _accounts.Add(a.Key, a.Value));
        }

        private UserManagerSettings InternalCreateSettingsByDefault()
		{
			var ret = new UserManagerSettings
			{
				Accounts = new Dictionary<string, UserAccountSettings>()
			};

			// Root gets a fixed hash value. Guest gets the hash of the empty string, so an empty
			// or null password matches guest, because InternalCheckUserPassword turns null into
			// empty.
			ret.Accounts.Add("root", new UserAccountSettings()
			{
				GroupTitle = "Суперпользователи",
				Info = "",
				Name = "Суперпользователь",
				PasswordHash = new Guid("757e3317-705c-88e8-c624-9136e0c261c3"),
				Permissions = new SortedSet<string>()
			});

			ret.Accounts.Add("guest", new UserAccountSettings()
			{
				GroupTitle = "Гости",
				Info = "",
				Name = "Гость",
				PasswordHash = "".GetMd5Hash(),
				Permissions = new SortedSet<string>()
			});

			return ret;
		}

	    private void InternalSaveSettings(ISettingsProvider provider)
		{
			// Wraps the live account dictionary. Registered permissions are saved only as IDs
			// inside each account's set.
			var settings = new UserManagerSettings()
			{
				Accounts = this._accounts
			};
            provider.SaveSettings(RootSettingName, settings, null);
		}

		/// <inheritdoc />
		public UserAccount CurrentUser
		{
			get
			{
				lock (_sync)
				{
					// Builds a new UserAccount on each read, so later edits do not change objects
					// already returned.
					return CreateUserFromSettings(_currentUser, _accounts[_currentUser]);
				}

			}
		}

		private static UserAccount CreateUserFromSettings(string login, UserAccountSettings settings)
		{
			// A null login returns null before the settings are touched.
			if (login == null)
				return null;
			return new UserAccount(login, settings.Name, settings.Info, settings.GroupTitle);
		}

		/// <inheritdoc />
		public IObservable<Changes<UserAccount>> OnAccountChanged => _onUserChanged;

		/// <inheritdoc />
		public void ChangeUser(string login, string password)
		{
			UserAccount before;
			UserAccount after;
			lock (_sync)
			{
				if (!_accounts.ContainsKey(login))
				{
					var ex = new NotExistException($"Account with login {login} not exist.");
					_logger.Warn(ex, "Could not change user");
					throw ex;
				}

				// The existence check comes first, so an unknown login gives NotExistException
				// rather than a password error.
				if (!InternalCheckUserPassword(login, password))
				{
					var ex = new IncorrectAccountPasswordException($"Password for {login} is incorrect.");
					_logger.Warn(ex, "Could not change user");
					throw ex;
				}

				// Both snapshots are taken under the lock, so the pair reflects one consistent
				// switch.
				before = CreateUserFromSettings(_currentUser, _accounts[_currentUser]);
				_currentUser = login;
				after = CreateUserFromSettings(_currentUser, _accounts[_currentUser]);
			}

			// Raised outside the lock, so subscribers run without holding _sync. The pair is
			// passed new-first, and it is sent even when the login equals the current one.
			_onUserChanged.OnNext(new Changes<UserAccount>(after, before));
		}

		/// <inheritdoc />
		public void ForceChangeUser(string login)
		{
			UserAccount before;
			UserAccount after;
			// Same switch as ChangeUser but without any password check.
			lock (_sync)
			{
				if (!_accounts.ContainsKey(login))
				{
					var ex = new NotExistException($"Account with login {login} not exist.");
					_logger.Warn(ex, "Could not change user");
					throw ex;
				}

				before = CreateUserFromSettings(_currentUser, _accounts[_currentUser]);
				_currentUser = login;
				after = CreateUserFromSettings(_currentUser, _accounts[_currentUser]);
			}

			_onUserChanged.OnNext(new Changes<UserAccount>(after, before));
		}

		private bool InternalCheckUserPassword(string login, string password)
		{
			password = password ?? string.Empty;

			// Compares the stored hash with the hash of the given password by value; a null
			// password is hashed as the empty string.
			return _accounts[login].PasswordHash.Equals(password.GetMd5Hash());
		}

		/// <inheritdoc />
		public AccessPermission[] GetAllPermissions()
		{
			lock (_sync)
			{
				return _permissions.Values.ToArray();
			}
		}

		/// <inheritdoc />
		public void RegisterPermission(AccessPermission permission)
		{
			if (permission == null)
				throw new ArgumentNullException(nameof(permission));

			lock (_sync)
			{
				// A duplicate ID throws and leaves both dictionaries unchanged. Otherwise root is
				// granted the new permission at once, since AddAccountPermission refuses root.
				if (_permissions.ContainsKey(permission.ID))
				{
					var ex = new AlreadyExistException($"AccessPermission {permission} already exist");
					_logger.Error(ex, "Could not add permission");
					throw ex;
				}

				_permissions.Add(permission.ID, permission);
				_accounts["root"].Permissions.Add(permission.ID);
			}
		}

		/// <summary>
		/// Root and guest are refused before any existence check, so every guarded method throws
		/// UserAccessException for them.
		/// </summary>
		private void CheckSpecialNotModifedAcc(string login, string actionName)
		{
			if (login == "root")
			{
				var ex = new UserAccessException($"Couldn't {actionName} {"root"}");
				_logger.Warn(ex, $"Could not {actionName}");
				throw ex;
			}
			if (login == "guest")
			{
				var ex = new UserAccessException($"Couldn't {actionName} {"guest"}");
				_logger.Warn(ex, $"Could not {actionName}");
				throw ex;
			}
		}


		/// <inheritdoc />
		public bool CheckCurrentUserAccess(string permissionId)
		{
			if (permissionId == null)
				throw new ArgumentNullException(nameof(permissionId));

			lock (_sync)
			{
				// A permission ID stored on the account but not registered still throws here
				// instead of returning false.
				if (!_permissions.ContainsKey(permissionId))
				{
					var ex = new NotExistException($"AccessPermission with ID={permissionId} not exist");
					_logger.Error(ex, "Could not CheckUserAccess");
					throw ex;
				}
				return _accounts[_currentUser].Permissions.Contains(permissionId);
			}
		}

		/// <inheritdoc />
		public bool CheckUserAccess(string login, string permissionId)
		{
			if (login == null)
				throw new ArgumentNullException(nameof(login));

			if (permissionId == null)
				throw new ArgumentNullException(nameof(permissionId));

			lock (_sync)
			{
				if (!_accounts.ContainsKey(login))
				{
					var ex = new NotExistException($"Account with login {login} not exist.");
					_logger.Warn(ex, "Could not CheckUserAccess");
					throw ex;
				}

				if (!_permissions.ContainsKey(permissionId))
				{
					var ex = new NotExistException($"AccessPermission with ID={permissionId} not exist");
					_logger.Error(ex, "Could not CheckUserAccess");
					throw ex;
				}

				return _accounts[login].Permissions.Contains(permissionId);
			}
		}

		/// <inheritdoc />
		public AccessPermission[] GetAccountPermissions(string login)
		{
			if (login == null)
				throw new ArgumentNullException(nameof(login));
			lock (_sync)
			{
				if (!_accounts.ContainsKey(login))
				{
					var ex = new NotExistException($"Account with login {login} not exist.");
					_logger.Warn(ex, "Could not GetAccountPermissions");
					throw ex;
				}

				// Skips stored IDs that are not registered. For example, an account holding
				// {"a","b"} with only "a" registered yields one permission.
				return _accounts[login].Permissions.Where(a => _permissions.ContainsKey(a)).Select(a => _permissions[a]).ToArray();
			}
		}

		/// <inheritdoc />
		public void AddAccountPermission(string login, string permissionId)
		{
			if (login == null)
				throw new ArgumentNullException(nameof(login));

			if (permissionId == null)
				throw new ArgumentNullException(nameof(permissionId));

			lock (_sync)
			{
				CheckSpecialNotModifedAcc(login, "AddAccountPermission");

				if (!_accounts.ContainsKey(login))
				{
					var ex = new NotExistException($"Account with login {login} not exist.");
					_logger.Warn(ex, "Could not AddAccountPermission");
					throw ex;
				}

				if (!_permissions.ContainsKey(permissionId))
				{
					var ex = new NotExistException($"AccessPermission with ID={permissionId} not exist");
					_logger.Error(ex, "Could not AddAccountPermission");
					throw ex;
				}
				var acc = _accounts[login];

				if (!acc.Permissions.Contains(permissionId))
				{
					acc.Permissions.Add(permissionId);
				}
			}
		}

		/// <inheritdoc />
		public void RemoveAccountPermission(string login, string permissionId)
		{
			if (login == null)
				throw new ArgumentNullException(nameof(login));

			if (permissionId == null)
				throw new ArgumentNullException(nameof(permissionId));

			lock (_sync)
			{
				CheckSpecialNotModifedAcc(login, "RemoveAccountPermission");
				var acc = _accounts[login];

				// Removing a permission the account does not hold does nothing.
				if (acc.Permissions.Contains(permissionId))
				{
					acc.Permissions.Remove(permissionId);
				}
			}
		}

		/// <inheritdoc />
		public UserAccount[] GetAllUserAccounts()
		{
			lock (_sync)
			{
				return _accounts.Select(a => CreateUserFromSettings(a.Key, a.Value)).ToArray();
			}
		}

		/// <inheritdoc />
		public void AddUserAccount(UserAccount account, string password)
		{
			if (account == null)
				throw new ArgumentNullException(nameof(account));

			lock (_sync)
			{
				CheckSpecialNotModifedAcc(account.Login, "AddUserAccount");

				if (_accounts.ContainsKey(account.Login))
				{
					var ex = new AlreadyExistException($"Account with login {account.Login} already exist.");
					_logger.Warn(ex, "Could not AddUserAccount");
					throw ex;
				}

				// The new account starts with an empty permission set and the hash of the given
				// password.
				_accounts.Add(account.Login, new UserAccountSettings()
				{
					GroupTitle = account.GroupTitle,
					Info = account.Info,
					Name = account.Name,
					PasswordHash = password.GetMd5Hash(),
					Permissions = new SortedSet<string>()
				});
			}
		}

		/// <inheritdoc />
		public void RemoveUserAccount(string login)
		{
			if (login == null)
				throw new ArgumentNullException(nameof(login));

			lock (_sync)
			{
				CheckSpecialNotModifedAcc(login, "RemoveUserAccount");

				if (!_accounts.ContainsKey(login))
				{
					var ex = new NotExistException($"Account with login {login} not exist.");
					_logger.Warn(ex, "Could not RemoveUserAccount");
					throw ex;
				}

				_accounts.Remove(login);
				// Removing the current account silently switches to guest; no change notification
				// is raised.
				if (_currentUser == login)
					_currentUser = "guest";
			}
		}

		/// <inheritdoc />
		public void ChangeUserAccountInfo(UserAccount newAccountInfo)
		{
			lock (_sync)
			{
				// Only Info, Name and GroupTitle are copied. Login, password hash and permissions
				// stay as they were.
				CheckSpecialNotModifedAcc(newAccountInfo.Login, "ChangeUserAccountInfo");

				if (!_accounts.ContainsKey(newAccountInfo.Login))
				{
					var ex = new NotExistException($"Account with login {newAccountInfo.Login} not exist.");
					_logger.Warn(ex, "Could not ChangeUserAccountInfo");
					throw ex;
				}
				var acc = _accounts[newAccountInfo.Login];
				acc.Info = newAccountInfo.Info;
				acc.Name = newAccountInfo.Name;
				acc.GroupTitle = newAccountInfo.GroupTitle;
			}
		}

		/// <inheritdoc />
		public void ChangeUserPassword(string login, string oldPassword, string newPassword)
		{
			lock (_sync)
			{
				CheckSpecialNotModifedAcc(login, "ChangeUserPassword");

				if (!_accounts.ContainsKey(login))
				{
					var ex = new NotExistException($"Account with login {login} not exist.");
					_logger.Warn(ex, "Could not ChangeUserPassword");
					throw ex;
				}

				// The old password must match before the hash is replaced.
				if (!InternalCheckUserPassword(login, oldPassword))
				{
					var ex = new IncorrectAccountPasswordException($"Password for {login} is incorrect.");
					_logger.Warn(ex, "Could not ChangeUserPassword");
					throw ex;
				}

				_accounts[login].PasswordHash = newPassword.GetMd5Hash();
			}
		}

		/// <inheritdoc />
		public void Dispose()
		{
			try
			{
				// The only place accounts reach the provider. A save failure is logged and
				// swallowed, so the changes made since construction are lost without an exception.
				InternalSaveSettings(_settingsProvider);
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Couldn't save user account provider");
			}
		}
	}
}

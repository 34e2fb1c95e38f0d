/*
 * Manages the logged-in user and the stored accounts, backed by an IAuthRepository and a set of
 * permissions supplied through MEF imports. On construction it ensures the root and guest accounts
 * exist, grants root every imported permission, clears guest's permissions, and then logs in as
 * guest, so a current user is set from then on. Logins check a password against the stored hash,
 * replace the current user under a lock and push the new user to two Rx subjects. Account edits
 * lowercase user names, refuse to touch root or guest, and require the current user to hold every
 * permission being granted, checked through Accept.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Reactive.Subjects;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using NLog;
using ElbeBex.Core.Extentions;


namespace ElbeBex.Core
{
    
    [Export(typeof(IAuthService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AuthService : IAuthService
    {
        
        private readonly IAuthRepository _repository;
        /// <summary>
        /// Every permission imported at construction, copied into an array; GetPermissions filters
        /// it by what the current user holds, and ToString serializes all of it.
        /// </summary>
        private readonly UserPermission[] _permissions;

        public const string RootUserName = "root";
        public const string GuestUserName = "guest";

        /// <summary>
        /// Marks hashes in the PBKDF2 format written by GenerateSalt; a stored hash without this
        /// prefix goes to the fallback check at the end of VerifyPassword.
        /// </summary>
        private const string HashPrefix = "pbkdf2:";
        /// <summary>
        /// Shared by GenerateSalt and VerifyPassword, and not stored in the hash string, so
        /// changing it makes existing prefixed hashes fail to verify.
        /// </summary>
        private const int HashIterations = 10000;
        
        /// <summary>
        /// Read under _sync in CurrentUser and Accept; null only until the constructor's Logout
        /// runs.
        /// </summary>
        private UserInfo _currentUser;
        private readonly object _sync = new object();
        private readonly Subject<UserInfo> _onUserChanged = new Subject<UserInfo>();
        private readonly Subject<UserChangedEvent> _onUserChangedEx = new Subject<UserChangedEvent>();
        
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        [ImportingConstructor]
        public AuthService(IAuthRepository repository, [ImportMany]IEnumerable<UserPermission> permissions)
        {
            _repository = repository;
            _permissions = permissions.ToArray();
            // Must run before Logout, which loads the guest account from the repository.
            FindOrCreateSpecialUsers();
            Logout();
        }

        public UserInfo[] GetAllUsers()
        {
            // Root and guest are hidden from the list; each remaining record is wrapped in a new
            // UserInfo.
            return _repository.GetAllUsers().Where(a=>!IsSpecialUsers(a.UserName)).Select(a=>new UserInfo(a)).ToArray();
        }

        public UserPermission[] GetPermissions()
        {
            // Only permissions the current user holds are returned, so guest, whose permissions
            // are cleared at startup, gets an empty array.
            return _permissions.Where(a=>Accept(a.Name)).ToArray();
        }

        public UserInfo CurrentUser
        {
            get
            {
                lock (_sync)
                {
                    return _currentUser;
                }
            }
        }

        
        public IObservable<UserInfo> OnUserChanged => _onUserChanged;
        public IObservable<UserChangedEvent> OnUserChangedEx => _onUserChangedEx;

        public void Login(string userName, string password)
        {
            if (!_repository.Exist(userName))
                throw new ArgumentException(string.Format(RS.AuthService_Login_User___0___does_not_exist, userName));

            var userData = _repository.GetUser(userName);

            if (!VerifyPassword(password, userData.PasswordHash))
                throw new AuthenticationException(RS.AuthService_Login_Incorrect_password);

            // Reloads the user from the repository rather than reusing userData, so the current
            // user carries the stored display name and permissions.
            SetCurrentUser(userName);
        }

        /// <summary>
        /// Same checks as Login except the password, which is not verified.
        /// </summary>
        public void ForceLogin(string userName)
        {
            if (!_repository.Exist(userName))
                throw new ArgumentException(string.Format(RS.AuthService_Login_User___0___does_not_exist, userName));

            SetCurrentUser(userName);
        }

        private void SetCurrentUser(string user)
        {
            // Read before the lock so OnUserChangedEx subscribers receive the previous user; on
            // the constructor's first call this is null.
            var oldUser = _currentUser;
            lock (_sync)
            {
                _currentUser = new UserInfo(_repository.GetUser(user));
                _logger.Info("Login '{0}'", _currentUser);
            }
            // Notifications are sent outside the lock, and an exception from a subscriber is only
            // logged, so the login itself still takes effect.
            try
            {
                _onUserChanged.OnNext(_currentUser);
                _onUserChangedEx.OnNext(new UserChangedEvent(oldUser, _currentUser));
            }
            catch (Exception e)
            {
                _logger.Warn(e, "Exception on publication message about change user");
            }
        }

        public void Logout()
        {
            _logger.Info("Logout '{0}'", _currentUser);
            // Logging out means switching to guest, which raises the same change notifications as
            // a login.
            SetCurrentUser(GuestUserName);
        }

        public bool Accept(string permissionName)
        {
            lock (_sync)
            {
                // Membership is an exact, case-sensitive string match on the permission name.
                return _currentUser.Permissions.Contains(permissionName);
            }
        }

        public void RemoveUser(string userName)
        {
            userName = userName.ToLower();
            if (!_repository.Exist(userName))
                throw new ArgumentException(string.Format(RS.AuthService_Login_User___0___does_not_exist, userName));

            // Compared after lowercasing, so a mixed-case argument matches a current user whose
            // stored name is lowercase.
            if (_currentUser.UserName == userName)
                throw new ArgumentException(string.Format(RS.AuthService_RemoveUser_Can_not_delete_the_current_user));

            if (IsSpecialUsers(userName))
                throw new ArgumentException(string.Format(RS.AuthService_RemoveUser_Can_not_delete_user_of___0__, userName));

            _repository.Remove(userName);
            _logger.Trace("RemoveUser '{0}'", userName);
        }

        public void AddUser(UserInfo info, string password)
        {
            // The existence check uses the lowercased name, so 'Bob' is rejected when 'bob'
            // exists; the message keeps the name as typed.
            if (_repository.Exist(info.UserName.ToLower()))
                throw new ArgumentException(string.Format(RS.AuthService_AddUser_User___0___already_exists, info.UserName));
            info.UserName = info.UserName.ToLower();
            ValidateUserName(info.UserName);
            ValidateDisplayName(info.DisplayName);
            ValidatePassword((password ?? "").Trim(' '));
            // All checks run before anything is stored, so granting a permission the current user
            // lacks leaves no record behind.
            ValidatePermissions(info.Permissions);


            var newUser = new UserData()
            {
                PasswordHash = GenerateSalt(password),
                UserName = info.UserName
            };

            // The record is first stored with only name and hash; UpdateUser then writes the
            // display name and permissions, repeating its own checks.
            _repository.Add(newUser);
            UpdateUser(info);
            _logger.Trace("AddUser '{0}'", info);
        }

        public void ChangeUserPassword(string userName, string password)
        {
            // IsSpecialUsers ignores case, so this check holds before the name is lowercased.
            if(IsSpecialUsers(userName))
                throw new ArgumentException(string.Format(RS.AuthService_ChangeUserPassword_Can_not_change_user_is_password_for___0__, userName));
            
            userName = userName.ToLower();
            if (!_repository.Exist(userName))
                throw new ArgumentException(string.Format(RS.AuthService_ChangeUserPassword_User___0___does_not_exist, userName));

            ValidatePassword(password);
            var userData = _repository.GetUser(userName);
            userData.PasswordHash = GenerateSalt(password);
            _repository.Save(userData);
            _logger.Trace("ChangeUserPassword '{0}'", userName);
        }

        public UserInfo CreateNewUser()
        {
            var template = "newuser";
            var index = 1;
            // Probes newuser, newuser1, newuser2 and so on; if newuser and newuser1 exist, the
            // result is newuser2. Nothing is stored here, the result is a template for AddUser.
            while (_repository.Exist(template))
            {
                template = $"newuser{index.ToString(CultureInfo.InvariantCulture)}";
                index++;
            }
            var info= new UserInfo(new UserData()
            {
                DisplayName = template,
                UserName = template
            });
            _logger.Trace("CreateNewUser '{0}'", info);
            return info;
        }

        public void UpdateUser(UserInfo userInfo)
        {
            if(IsSpecialUsers(userInfo.UserName))
                throw new ArgumentException(string.Format(RS.AuthService_UpdateUser_Can_not_change_user_of___0__,userInfo.UserName));

            userInfo.UserName = userInfo.UserName.ToLower();
            if (!_repository.Exist(userInfo.UserName))
                throw new ArgumentException(string.Format(RS.AuthService_ChangeUserPassword_User___0___does_not_exist, userInfo.UserName));

            ValidateDisplayName(userInfo.DisplayName);

            // The first permission the current user lacks blocks the whole update, so a user can
            // only grant rights they hold.
            var blockPermision = userInfo.Permissions.FirstOrDefault(a => !Accept(a));
            if (blockPermision!=null)
                throw new AuthenticationException(string.Format(RS.AuthService_UpdateUser_You_do_not_have_rights_to___0__, blockPermision));

            var userData = _repository.GetUser(userInfo.UserName);
            userData.DisplayName = userInfo.DisplayName;
            // Replaces the stored list entirely, so permissions left out of userInfo are revoked.
            userData.Permissions = userInfo.Permissions.ToList();
            _repository.Save(userData);

           _logger.Trace("UpdateUser '{0}'", userInfo);
        }


        #region Helper

        private void ValidateUserName(string userName)
        {
            // A letter followed by 1 to 20 more allowed characters, so accepted names are 2 to 21
            // characters long.
            if (!Regex.IsMatch(userName, "^[a-zA-Z][a-zA-Z0-9-_\\.]{1,20}$"))
                throw new ArgumentException(RS.AuthService_ValidateUserName_The_name_should_consist_of_letters_and_numbers);
        }

        private void ValidateDisplayName(string displayName)
        {
            // Allows only Cyrillic and Latin letters and digits, at least one; spaces and
            // punctuation are rejected.
            if (!Regex.IsMatch(displayName, "^[а-яА-ЯёЁa-zA-Z0-9]+$"))
                throw new ArgumentException(RS.AuthService_ValidateDisplayName_UserName_must_be_between_2_and_20_characters_long);
        }

        private void ValidatePassword(string password)
        {
            if(password.IsNullOrWhiteSpace())
                throw new ArgumentException(RS.AuthService_ValidatePassword_The_password_must_consist_of_lowercase_and_uppercase_Latin_letters__numbers);
            
            // Lookaheads require at least one digit, one lowercase and one uppercase Latin letter
            // and no whitespace; 'Abc1' passes, 'abc1' fails. Beyond those three characters no
            // minimum length applies.
            if (!Regex.IsMatch(password, "^(?=.*\\d)(?=.*[a-z])(?=.*[A-Z])(?!.*\\s).*$"))
                throw new ArgumentException(RS.AuthService_ValidatePassword_The_password_must_consist_of_lowercase_and_uppercase_Latin_letters__numbers);
        }

        private string GenerateSalt(string password)
        {
            // A fresh random 16-byte salt is drawn on each call, so hashing the same password
            // twice yields different strings.
            using (var deriveBytes = new Rfc2898DeriveBytes(password ?? "", 16, HashIterations))
            {
                // Layout is prefix, Base64 salt, colon, Base64 of the 32-byte derived key;
                // VerifyPassword splits on that colon.
                return HashPrefix + Convert.ToBase64String(deriveBytes.Salt) + ":" + Convert.ToBase64String(deriveBytes.GetBytes(32));
            }
        }

        private bool IsSpecialUsers(string userName)
        {
            return string.Equals(userName, RootUserName, StringComparison.OrdinalIgnoreCase)
                   || string.Equals(userName, GuestUserName, StringComparison.OrdinalIgnoreCase);
        }

        private void FindOrCreateSpecialUsers()
        {
            // Root is created once, then on every start gains any imported permission it lacks, so
            // newly added permissions reach root while existing ones are kept.
            if (!_repository.Exist(RootUserName))
            {
                // The stored value has no pbkdf2 prefix, so VerifyPassword checks it through the
                // Guid fallback.
                _repository.Add(new UserData()
                {
                    UserName = RootUserName,
                    DisplayName = RS.AuthService_FindOrCreateSpecialUsers_Superuser,
                    PasswordHash = "757e3317-705c-88e8-c624-9136e0c261c3"
                });
            }

            var rootUser = _repository.GetUser(RootUserName);

            _permissions.Select(a=>a.Name).ForEach(a=> AddIfNotExists(rootUser.Permissions, a));
            
            _repository.Save(rootUser);

            if (!_repository.Exist(GuestUserName))
            {
                _repository.Add(new UserData()
                {
                    UserName = GuestUserName,
                    DisplayName = RS.AuthService_FindOrCreateSpecialUsers_Guest,
                    PasswordHash = "".GetMd5Hash().ToString()
                });
            }
            var guestUser = _repository.GetUser(GuestUserName);
            // Guest's permissions are cleared on each start, so anything granted to it is dropped
            // at the next construction.
            guestUser.Permissions.Clear();
            _repository.Save(guestUser);
        }

        private static void AddIfNotExists(ICollection<string> list, string item)
        {
            if (!list.Contains(item))
                list.Add(item);
        }

        private void ValidatePermissions(List<string> permissions)
        {
            foreach (var permission in permissions)
            {
                if (!Accept(permission))
                    throw new AuthenticationException(string.Format(RS.AuthService_ValidatePermissions_You_do_not_have_the_right_to_change_permission_to___0__, permission));
            }
        }

        private bool VerifyPassword(string password, string passwordHash)
        {
            if (passwordHash != null && passwordHash.StartsWith(HashPrefix, StringComparison.Ordinal))
            {
                // Base64 never contains ':', so a well-formed hash splits into exactly salt and
                // key.
                var parts = passwordHash.Substring(HashPrefix.Length).Split(':');
                if (parts.Length != 2)
                    return false;

                var salt = Convert.FromBase64String(parts[0]);
                var expected = Convert.FromBase64String(parts[1]);
                // The salt from the stored hash and the shared iteration count reproduce the key
                // GenerateSalt derived, if the password matches.
                using (var deriveBytes = new Rfc2898DeriveBytes(password ?? "", salt, HashIterations))
                {
                    var actual = deriveBytes.GetBytes(expected.Length);
                    // Every byte is compared and differences are ORed together, so the loop runs
                    // the full length regardless of where the first mismatch is.
                    var diff = 0;
                    for (var i = 0; i < expected.Length; i++)
                        diff |= actual[i] ^ expected[i];
                    return diff == 0;
                }
            }

            // A hash without the prefix is parsed as a Guid and compared with the MD5-based value
            // of the password.
            return password.GetMd5Hash().Equals(new Guid(passwordHash));
        }

        #endregion

        public override string ToString()
        {
            // Serializes every imported permission, not only those the current user holds.
            return JsonConvert.SerializeObject(_permissions);
        }

        public void Dispose()
        {
            // The repository handed in at construction is disposed together with the service.
            _repository.Dispose();
        }
    }

}

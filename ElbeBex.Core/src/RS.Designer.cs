namespace ElbeBex.Core {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или заново постройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class RS {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal RS() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ElbeBex.Core.RS", typeof(RS).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на User \'{0}\' already exists..
        /// </summary>
        internal static string AuthService_AddUser_User___0___already_exists {
            get {
                return ResourceManager.GetString("AuthService_AddUser_User___0___already_exists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Can&apos;t change user &apos;{0}&apos; password.
        /// </summary>
        internal static string AuthService_ChangeUserPassword_Can_not_change_user_is_password_for___0__ {
            get {
                return ResourceManager.GetString("AuthService_ChangeUserPassword_Can_not_change_user_is_password_for___0__", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на User &apos;{0}&apos; is not exist.
        /// </summary>
        internal static string AuthService_ChangeUserPassword_User___0___does_not_exist {
            get {
                return ResourceManager.GetString("AuthService_ChangeUserPassword_User___0___does_not_exist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Гость.
        /// </summary>
        internal static string AuthService_FindOrCreateSpecialUsers_Guest {
            get {
                return ResourceManager.GetString("AuthService_FindOrCreateSpecialUsers_Guest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Root.
        /// </summary>
        internal static string AuthService_FindOrCreateSpecialUsers_Superuser {
            get {
                return ResourceManager.GetString("AuthService_FindOrCreateSpecialUsers_Superuser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Incorrect password must be &apos;{0}&apos;.
        /// </summary>
        internal static string AuthService_Login_Incorrect_password {
            get {
                return ResourceManager.GetString("AuthService_Login_Incorrect_password", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на User &apos;{0}&apos; can&apos;t login.
        /// </summary>
        internal static string AuthService_Login_User___0___does_not_exist {
            get {
                return ResourceManager.GetString("AuthService_Login_User___0___does_not_exist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно удалить текущего пользователя.
        /// </summary>
        internal static string AuthService_RemoveUser_Can_not_delete_the_current_user {
            get {
                return ResourceManager.GetString("AuthService_RemoveUser_Can_not_delete_the_current_user", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Can&apos;t delete user with login &apos;{0}&apos;.
        /// </summary>
        internal static string AuthService_RemoveUser_Can_not_delete_user_of___0__ {
            get {
                return ResourceManager.GetString("AuthService_RemoveUser_Can_not_delete_user_of___0__", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Can&apos;t change user with login &apos;{0}&apos;.
        /// </summary>
        internal static string AuthService_UpdateUser_Can_not_change_user_of___0__ {
            get {
                return ResourceManager.GetString("AuthService_UpdateUser_Can_not_change_user_of___0__", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на You don&apos;t have right to &apos;{0}&apos;.
        /// </summary>
        internal static string AuthService_UpdateUser_You_do_not_have_rights_to___0__ {
            get {
                return ResourceManager.GetString("AuthService_UpdateUser_You_do_not_have_rights_to___0__", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Username must be between 2 and 20 characters long.
        /// </summary>
        internal static string AuthService_ValidateDisplayName_UserName_must_be_between_2_and_20_characters_long {
            get {
                return ResourceManager.GetString("AuthService_ValidateDisplayName_UserName_must_be_between_2_and_20_characters_long", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Password must consist of lower and upper case Latin letters, numbers and have at least 8 characters.
        /// </summary>
        internal static string AuthService_ValidatePassword_The_password_must_consist_of_lowercase_and_uppercase_Latin_letters__numbers {
            get {
                return ResourceManager.GetString("AuthService_ValidatePassword_The_password_must_consist_of_lowercase_and_uppercase_Latin_letters__numbers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Недостаточно прав для изменения разрешения &apos;{0}&apos;.
        /// </summary>
        internal static string AuthService_ValidatePermissions_You_do_not_have_the_right_to_change_permission_to___0__ {
            get {
                return ResourceManager.GetString("AuthService_ValidatePermissions_You_do_not_have_the_right_to_change_permission_to___0__", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The login must consist of lower and upper case Latin letters and have at least 2 characters.
        /// </summary>
        internal static string AuthService_ValidateUserName_The_name_should_consist_of_letters_and_numbers {
            get {
                return ResourceManager.GetString("AuthService_ValidateUserName_The_name_should_consist_of_letters_and_numbers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Guest.
        /// </summary>
        internal static string AuthServiceHelper_GetDisplayName_Guest {
            get {
                return ResourceManager.GetString("AuthServiceHelper_GetDisplayName_Guest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выгрузить.
        /// </summary>
        internal static string Button_ToolTip_Export {
            get {
                return ResourceManager.GetString("Button_ToolTip_Export", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Видимость элементов управления при нажатии на клавишу CapsLock.
        /// </summary>
        internal static string SecureCapsVisiblePermission_SecureCapsVisiblePermission_DisplayName {
            get {
                return ResourceManager.GetString("SecureCapsVisiblePermission_SecureCapsVisiblePermission_DisplayName", resourceCulture);
            }
        }
    }
}

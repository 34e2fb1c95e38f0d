namespace ElbeBex.Core.Profiles {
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
    public class ProfileRS {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ProfileRS() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ElbeBex.Core.Profiles.ProfileRS", typeof(ProfileRS).Assembly);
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
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Текущая конфигурация будет полностью заменено на конфигурацию профиля. Продолжить?.
        /// </summary>
        public static string CfgDumpWindowViewModel_Restore_Message {
            get {
                return ResourceManager.GetString("CfgDumpWindowViewModel_Restore_Message", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выбор и сохранение версии профиля.
        /// </summary>
        public static string CommonPanelVersionUserPermission_CommonPanelVersionUserPermission_DisplayName {
            get {
                return ResourceManager.GetString("CommonPanelVersionUserPermission_CommonPanelVersionUserPermission_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Установленные и текущая версия профиля равны.
        /// </summary>
        public static string DmCauseViewModel_OnNext_Equal {
            get {
                return ResourceManager.GetString("DmCauseViewModel_OnNext_Equal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Файл профайла &apos;{0}&apos; не найден..
        /// </summary>
        public static string JsonFileProfile_JsonFileProfile_FileNotFound {
            get {
                return ResourceManager.GetString("JsonFileProfile_JsonFileProfile_FileNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Файл &apos;{0}&apos; не содержит сообщений о профиле. Раздел &apos;{1}&apos;..
        /// </summary>
        public static string JsonFileProfile_JsonFileProfile_ProfileInfoNotFound {
            get {
                return ResourceManager.GetString("JsonFileProfile_JsonFileProfile_ProfileInfoNotFound", resourceCulture);
            }
        }
    }
}

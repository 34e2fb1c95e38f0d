namespace ElbeBex.TimeSync {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class RS {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal RS() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ElbeBex.TimeSync.RS", typeof(RS).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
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
        ///   Looks up a localized string similar to Синхронизация часов устройства.
        /// </summary>
        public static string OpenTimeSyncEditorPermission_OpenTimeSyncEditorPermission_Title {
            get {
                return ResourceManager.GetString("OpenTimeSyncEditorPermission_OpenTimeSyncEditorPermission_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Синхронизация часов.
        /// </summary>
        public static string SyncTimeWindowViewModel_Init_ErrorCaption {
            get {
                return ResourceManager.GetString("SyncTimeWindowViewModel_Init_ErrorCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Не удалось подключиться к часам устройства.
        /// </summary>
        public static string SyncTimeWindowViewModel_Init_ErrorMessage {
            get {
                return ResourceManager.GetString("SyncTimeWindowViewModel_Init_ErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ошибка синхронизации времени устройства с временем ПК.
        /// </summary>
        public static string SyncTimeWindowViewModel_Sync_SyncError {
            get {
                return ResourceManager.GetString("SyncTimeWindowViewModel_Sync_SyncError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Синхронизация часов.
        /// </summary>
        public static string SyncTimeWindowViewModel_SyncTimeWindowViewModel_ClockSync {
            get {
                return ResourceManager.GetString("SyncTimeWindowViewModel_SyncTimeWindowViewModel_ClockSync", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ошибка установки заданного времени устройства.
        /// </summary>
        public static string SyncTimeWindowViewModel_SyncUser_SyncError {
            get {
                return ResourceManager.GetString("SyncTimeWindowViewModel_SyncUser_SyncError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Показывает время часов устройства рядом со временем ПК и устанавливает его.
        /// </summary>
        public static string TimeSyncDeviceLink_TimeSyncDeviceLink_ {
            get {
                return ResourceManager.GetString("TimeSyncDeviceLink_TimeSyncDeviceLink_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Часы.
        /// </summary>
        public static string TimeSyncDeviceLink_TimeSyncDeviceLink_Title {
            get {
                return ResourceManager.GetString("TimeSyncDeviceLink_TimeSyncDeviceLink_Title", resourceCulture);
            }
        }
    }
}

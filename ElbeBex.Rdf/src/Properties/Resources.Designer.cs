namespace ElbeBex.Rdf.Properties
{
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("ElbeBex.Rdf.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Состояние.
        /// </summary>
        internal static string CommonStateViewModel_CommonStateViewModel_StateLabel {
            get {
                return ResourceManager.GetString("CommonStateViewModel_CommonStateViewModel_StateLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Связь.
        /// </summary>
        internal static string CommonStateViewModel_CommonStateViewModel_ConnectionLabel {
            get {
                return ResourceManager.GetString("CommonStateViewModel_CommonStateViewModel_ConnectionLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Режим.
        /// </summary>
        internal static string CommonStateViewModel_CommonStateViewModel_WorkModeLabel {
            get {
                return ResourceManager.GetString("CommonStateViewModel_CommonStateViewModel_WorkModeLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Нет связи.
        /// </summary>
        internal static string CommonStateViewModel_SetDisconnected_Disconnected {
            get {
                return ResourceManager.GetString("CommonStateViewModel_SetDisconnected_Disconnected", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Неустойчивая.
        /// </summary>
        internal static string CommonStateViewModel_SetConnection_Downgrade {
            get {
                return ResourceManager.GetString("CommonStateViewModel_SetConnection_Downgrade", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Есть.
        /// </summary>
        internal static string CommonStateViewModel_SetConnection_Connected {
            get {
                return ResourceManager.GetString("CommonStateViewModel_SetConnection_Connected", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Неизвестно.
        /// </summary>
        internal static string CommonStateViewModel_SetDisconnected_Unknown {
            get {
                return ResourceManager.GetString("CommonStateViewModel_SetDisconnected_Unknown", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Норма.
        /// </summary>
        internal static string CommonStateViewModel_SetState_Norm {
            get {
                return ResourceManager.GetString("CommonStateViewModel_SetState_Norm", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Предупр..
        /// </summary>
        internal static string CommonStateViewModel_SetState_Warning {
            get {
                return ResourceManager.GetString("CommonStateViewModel_SetState_Warning", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Авария.
        /// </summary>
        internal static string CommonStateViewModel_SetState_Alarm {
            get {
                return ResourceManager.GetString("CommonStateViewModel_SetState_Alarm", resourceCulture);
            }
        }
    }
}

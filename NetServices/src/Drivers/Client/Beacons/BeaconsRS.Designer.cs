namespace Net.Services.Drivers.Client.Beacons {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class BeaconsRS {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal BeaconsRS() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Net.Services.Drivers.Client.Beacons.BeaconsRS", typeof(BeaconsRS).Assembly);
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
        ///   Looks up a localized string similar to Адрес: .
        /// </summary>
        public static string DeviceInfo_DeviceInfo_Addr {
            get {
                return ResourceManager.GetString("DeviceInfo_DeviceInfo_Addr", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Сетевое имя: .
        /// </summary>
        public static string DeviceInfo_DeviceInfo_NetName {
            get {
                return ResourceManager.GetString("DeviceInfo_DeviceInfo_NetName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Неизвестное устройство (VID {0}, CID {1}).
        /// </summary>
        public static string DeviceInfo_DeviceInfo_UnknownDevice {
            get {
                return ResourceManager.GetString("DeviceInfo_DeviceInfo_UnknownDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Описания устройства нет в базе описаний устройств (UDDB).
        /// </summary>
        public static string DeviceInfo_DeviceInfo_UnknownDeviceDesc {
            get {
                return ResourceManager.GetString("DeviceInfo_DeviceInfo_UnknownDeviceDesc", resourceCulture);
            }
        }
    }
}

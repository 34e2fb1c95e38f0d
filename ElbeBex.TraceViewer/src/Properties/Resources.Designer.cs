namespace ElbeBex.TraceViewer.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("ElbeBex.TraceViewer.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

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
        ///   Looks up a localized string similar to Адрес.
        /// </summary>
        public static string GridViewColumn_Address_Header {
            get {
                return ResourceManager.GetString("GridViewColumn_Address_Header", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Дата.
        /// </summary>
        public static string GridViewColumn_Date_Header {
            get {
                return ResourceManager.GetString("GridViewColumn_Date_Header", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Объект.
        /// </summary>
        public static string GridViewColumn_Object_Header {
            get {
                return ResourceManager.GetString("GridViewColumn_Object_Header", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Субъект.
        /// </summary>
        public static string GridViewColumn_Subject_Header {
            get {
                return ResourceManager.GetString("GridViewColumn_Subject_Header", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Пользователь.
        /// </summary>
        public static string GridViewColumn_UserName_Header {
            get {
                return ResourceManager.GetString("GridViewColumn_UserName_Header", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Посмотр лога Комплект.
        /// </summary>
        public static string TraceViewerToolLink_Display_Name_Tormeno {
            get {
                return ResourceManager.GetString("TraceViewerToolLink_Display_Name_Tormeno", resourceCulture);
            }
        }
    }
}

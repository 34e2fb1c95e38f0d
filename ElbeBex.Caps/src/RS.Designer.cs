namespace ElbeBex.Caps {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class RS {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal RS() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("ElbeBex.Caps.RS", typeof(RS).Assembly);
                }
                return resourceMan;
            }
        }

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
        ///   Looks up a localized string similar to Сведения об устройстве.
        /// </summary>
        internal static string CapsLink_CapsLink_Info {
            get {
                return ResourceManager.GetString("CapsLink_CapsLink_Info", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Сохранить сведения об устройстве.
        /// </summary>
        internal static string CapsWindowViewModel_SaveToFile {
            get {
                return ResourceManager.GetString("CapsWindowViewModel_SaveToFile", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Сведения.
        /// </summary>
        internal static string CapsWindowViewModel_SheetName {
            get {
                return ResourceManager.GetString("CapsWindowViewModel_SheetName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Пароль.
        /// </summary>
        internal static string PassDialogViewModel_PassDialogViewModel_Title {
            get {
                return ResourceManager.GetString("PassDialogViewModel_PassDialogViewModel_Title", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Просмотр закрытых сведений об устройстве.
        /// </summary>
        internal static string SecureCapsVisiblePermission_SecureCapsVisiblePermission_DisplayName {
            get {
                return ResourceManager.GetString("SecureCapsVisiblePermission_SecureCapsVisiblePermission_DisplayName", resourceCulture);
            }
        }
    }
}

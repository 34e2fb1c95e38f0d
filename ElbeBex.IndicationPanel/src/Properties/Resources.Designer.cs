namespace ElbeBex.IndicationPanel.Properties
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
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ElbeBex.IndicationPanel.Properties.Resources", typeof(Resources).Assembly);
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
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Трансляция на панели индикации.
        /// </summary>
        internal static string IndicationPanelListViewModel_IndicationPanelListViewModel_BroadcastOnIP {
            get {
                return ResourceManager.GetString("IndicationPanelListViewModel_IndicationPanelListViewModel_BroadcastOnIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ПИ: COM1.
        /// </summary>
        internal static string IndicationPanelList_IndicationPanel_COM1 {
            get {
                return ResourceManager.GetString("IndicationPanelList_IndicationPanel_COM1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ПИ: COM2.
        /// </summary>
        internal static string IndicationPanelList_IndicationPanel_COM2 {
            get {
                return ResourceManager.GetString("IndicationPanelList_IndicationPanel_COM2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ПИ: COM3.
        /// </summary>
        internal static string IndicationPanelList_IndicationPanel_COM3 {
            get {
                return ResourceManager.GetString("IndicationPanelList_IndicationPanel_COM3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Выберите устройство.
        /// </summary>
        internal static string IndicationPanelViewModel_SelectDevice {
            get {
                return ResourceManager.GetString("IndicationPanelViewModel_SelectDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ПИ: .
        /// </summary>
        internal static string IndicationPanelViewModel_UpdateValues_IP_ {
            get {
                return ResourceManager.GetString("IndicationPanelViewModel_UpdateValues_IP_", resourceCulture);
            }
        }
    }
}

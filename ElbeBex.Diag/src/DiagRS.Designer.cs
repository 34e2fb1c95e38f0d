namespace ElbeBex.Diag {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class DiagRS {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal DiagRS() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ElbeBex.Diag.DiagRS", typeof(DiagRS).Assembly);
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
        
        public static string Button_ToolTip_Export {
            get {
                return ResourceManager.GetString("Button_ToolTip_Export", resourceCulture);
            }
        }
        
        public static string Button_ToolTip_ManualRefresh {
            get {
                return ResourceManager.GetString("Button_ToolTip_ManualRefresh", resourceCulture);
            }
        }
        
        public static string Button_ToolTip_SpeedUp {
            get {
                return ResourceManager.GetString("Button_ToolTip_SpeedUp", resourceCulture);
            }
        }
        
        public static string Button_ToolTip_SwitchedShowDisabledCause {
            get {
                return ResourceManager.GetString("Button_ToolTip_SwitchedShowDisabledCause", resourceCulture);
            }
        }
        
        public static string CauseListViewModel_CauseListViewModel_List {
            get {
                return ResourceManager.GetString("CauseListViewModel_CauseListViewModel_List", resourceCulture);
            }
        }
        
        public static string CauseListViewModel_Export_File___csv____csv {
            get {
                return ResourceManager.GetString("CauseListViewModel_Export_File___csv____csv", resourceCulture);
            }
        }
        
        public static string CauseListViewModel_Export_State_List {
            get {
                return ResourceManager.GetString("CauseListViewModel_Export_State_List", resourceCulture);
            }
        }
        
        public static string DataGridTextColumn_Header_Address {
            get {
                return ResourceManager.GetString("DataGridTextColumn_Header_Address", resourceCulture);
            }
        }
        
        public static string DataGridTextColumn_Header_Availability {
            get {
                return ResourceManager.GetString("DataGridTextColumn_Header_Availability", resourceCulture);
            }
        }
        
        public static string DataGridTextColumn_Header_BlockName {
            get {
                return ResourceManager.GetString("DataGridTextColumn_Header_BlockName", resourceCulture);
            }
        }
        
        public static string DataGridTextColumn_Header_Channel {
            get {
                return ResourceManager.GetString("DataGridTextColumn_Header_Channel", resourceCulture);
            }
        }
        
        public static string DataGridTextColumn_Header_Date {
            get {
                return ResourceManager.GetString("DataGridTextColumn_Header_Date", resourceCulture);
            }
        }
        
        public static string DataGridTextColumn_Header_DependentTiles {
            get {
                return ResourceManager.GetString("DataGridTextColumn_Header_DependentTiles", resourceCulture);
            }
        }
        
        public static string DataGridTextColumn_Header_Description {
            get {
                return ResourceManager.GetString("DataGridTextColumn_Header_Description", resourceCulture);
            }
        }
        
        public static string DataGridTextColumn_Header_Device {
            get {
                return ResourceManager.GetString("DataGridTextColumn_Header_Device", resourceCulture);
            }
        }
        
        public static string DataGridTextColumn_Header_Diagnostics {
            get {
                return ResourceManager.GetString("DataGridTextColumn_Header_Diagnostics", resourceCulture);
            }
        }
        
        public static string DataGridTextColumn_Header_FromState {
            get {
                return ResourceManager.GetString("DataGridTextColumn_Header_FromState", resourceCulture);
            }
        }
        
        public static string DataGridTextColumn_Header_PrevReason {
            get {
                return ResourceManager.GetString("DataGridTextColumn_Header_PrevReason", resourceCulture);
            }
        }
        
        public static string DataGridTextColumn_Header_Reason {
            get {
                return ResourceManager.GetString("DataGridTextColumn_Header_Reason", resourceCulture);
            }
        }
        
        public static string DataGridTextColumn_Header_State {
            get {
                return ResourceManager.GetString("DataGridTextColumn_Header_State", resourceCulture);
            }
        }
        
        public static string Diag_DiagLoadError {
            get {
                return ResourceManager.GetString("Diag_DiagLoadError", resourceCulture);
            }
        }
        
        public static string Diag_DiagRunError {
            get {
                return ResourceManager.GetString("Diag_DiagRunError", resourceCulture);
            }
        }
        
        public static string Diag_Error {
            get {
                return ResourceManager.GetString("Diag_Error", resourceCulture);
            }
        }
        
        public static string Diag_Export_To_File_Error {
            get {
                return ResourceManager.GetString("Diag_Export_To_File_Error", resourceCulture);
            }
        }
        
        public static string Diag_IsDisabled {
            get {
                return ResourceManager.GetString("Diag_IsDisabled", resourceCulture);
            }
        }
        
        public static string Diag_IsEnabled {
            get {
                return ResourceManager.GetString("Diag_IsEnabled", resourceCulture);
            }
        }
        
        public static string Diag_TextBlock_Text_From {
            get {
                return ResourceManager.GetString("Diag_TextBlock_Text_From", resourceCulture);
            }
        }
        
        public static string Diag_TextBlock_Text_To {
            get {
                return ResourceManager.GetString("Diag_TextBlock_Text_To", resourceCulture);
            }
        }
        
        public static string Diag_Unknown {
            get {
                return ResourceManager.GetString("Diag_Unknown", resourceCulture);
            }
        }
        
        public static string DiagDeviceLink_DiagDeviceLink_DisplayName {
            get {
                return ResourceManager.GetString("DiagDeviceLink_DiagDeviceLink_DisplayName", resourceCulture);
            }
        }
        
        public static string DiagnosticHistoryViewModel_Diagnostics_Log {
            get {
                return ResourceManager.GetString("DiagnosticHistoryViewModel_Diagnostics_Log", resourceCulture);
            }
        }
        
        public static string DiagnosticHistoryViewModel_Export_Diagnostics_Log_ {
            get {
                return ResourceManager.GetString("DiagnosticHistoryViewModel_Export_Diagnostics_Log_", resourceCulture);
            }
        }
        
        public static string DiagWindowViewModel_DisplayName__0_ {
            get {
                return ResourceManager.GetString("DiagWindowViewModel_DisplayName__0_", resourceCulture);
            }
        }
        
        public static string DiagWindowViewModel_Link_DisplayName {
            get {
                return ResourceManager.GetString("DiagWindowViewModel_Link_DisplayName", resourceCulture);
            }
        }
        
        public static string Export_ToolTip_Export_Journal {
            get {
                return ResourceManager.GetString("Export_ToolTip_Export_Journal", resourceCulture);
            }
        }
        
        public static string HamburgerMenu_TextBlock_Text_Menu {
            get {
                return ResourceManager.GetString("HamburgerMenu_TextBlock_Text_Menu", resourceCulture);
            }
        }
        
        public static string MenuItem_Header_History_Clear {
            get {
                return ResourceManager.GetString("MenuItem_Header_History_Clear", resourceCulture);
            }
        }
        
        public static string OpenDiagPermission_OpenDiagPermission_DisplayName {
            get {
                return ResourceManager.GetString("OpenDiagPermission_OpenDiagPermission_DisplayName", resourceCulture);
            }
        }
        
        public static string ProblemHistoryViewModel_Export_ProblemHistory__ {
            get {
                return ResourceManager.GetString("ProblemHistoryViewModel_Export_ProblemHistory__", resourceCulture);
            }
        }
        
        public static string ProblemHistoryViewModel_ProblemHistory {
            get {
                return ResourceManager.GetString("ProblemHistoryViewModel_ProblemHistory", resourceCulture);
            }
        }
        
        public static string ProblemListViewModel_ProblemListViewModel_DisplayName {
            get {
                return ResourceManager.GetString("ProblemListViewModel_ProblemListViewModel_DisplayName", resourceCulture);
            }
        }
        
        public static string SettingsViewModel_DisplayName_Settings {
            get {
                return ResourceManager.GetString("SettingsViewModel_DisplayName_Settings", resourceCulture);
            }
        }
        
        public static string StateEnumLocalize_GeDisplayName_Alarm {
            get {
                return ResourceManager.GetString("StateEnumLocalize_GeDisplayName_Alarm", resourceCulture);
            }
        }
        
        public static string StateEnumLocalize_GeDisplayName_Ok {
            get {
                return ResourceManager.GetString("StateEnumLocalize_GeDisplayName_Ok", resourceCulture);
            }
        }
        
        public static string StateEnumLocalize_GeDisplayName_Unknown {
            get {
                return ResourceManager.GetString("StateEnumLocalize_GeDisplayName_Unknown", resourceCulture);
            }
        }
        
        public static string StateEnumLocalize_GeDisplayName_Warning {
            get {
                return ResourceManager.GetString("StateEnumLocalize_GeDisplayName_Warning", resourceCulture);
            }
        }
        
        public static string StatusBar_TextBlock_Run_Text__Of__ {
            get {
                return ResourceManager.GetString("StatusBar_TextBlock_Run_Text__Of__", resourceCulture);
            }
        }
        
        public static string StatusBar_TextBlock_Run_Text_Diagnostics_ {
            get {
                return ResourceManager.GetString("StatusBar_TextBlock_Run_Text_Diagnostics_", resourceCulture);
            }
        }
        
        public static string StatusBar_TextBlock_Run_Text_Records_ {
            get {
                return ResourceManager.GetString("StatusBar_TextBlock_Run_Text_Records_", resourceCulture);
            }
        }
        
        public static string TextBox_Text_Search {
            get {
                return ResourceManager.GetString("TextBox_Text_Search", resourceCulture);
            }
        }
        
        public static string TileMapViewModel_DisplayName_Scheme {
            get {
                return ResourceManager.GetString("TileMapViewModel_DisplayName_Scheme", resourceCulture);
            }
        }
        
        public static string TileMapViewModel_Export_Picture___png____png {
            get {
                return ResourceManager.GetString("TileMapViewModel_Export_Picture___png____png", resourceCulture);
            }
        }
        
        public static string Viewbox_ToolTip_Communication_is_OK {
            get {
                return ResourceManager.GetString("Viewbox_ToolTip_Communication_is_OK", resourceCulture);
            }
        }
        
        public static string Viewbox_ToolTip_No_communication_with_the_device {
            get {
                return ResourceManager.GetString("Viewbox_ToolTip_No_communication_with_the_device", resourceCulture);
            }
        }
        
        public static string WellKnownAliasesLocalizer_GetDisplayName_diag_design {
            get {
                return ResourceManager.GetString("WellKnownAliasesLocalizer_GetDisplayName_diag_design", resourceCulture);
            }
        }
        
        public static string WellKnownAliasesLocalizer_GetDisplayName_diag_func {
            get {
                return ResourceManager.GetString("WellKnownAliasesLocalizer_GetDisplayName_diag_func", resourceCulture);
            }
        }
    }
}

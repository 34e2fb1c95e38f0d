namespace ElbeBex.Probe {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс был автоматически создан при помощи StronglyTypedResourceBuilder
    // класс с помощью таких средств, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class ProbeRS {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ProbeRS() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ElbeBex.Probe.ProbeRS", typeof(ProbeRS).Assembly);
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
        
        public static string Button_Content_Connect {
            get {
                return ResourceManager.GetString("Button_Content_Connect", resourceCulture);
            }
        }
        
        public static string Button_Content_Disconnect {
            get {
                return ResourceManager.GetString("Button_Content_Disconnect", resourceCulture);
            }
        }
        
        public static string Button_Content_Reconnect {
            get {
                return ResourceManager.GetString("Button_Content_Reconnect", resourceCulture);
            }
        }
        
        public static string Button_SelectNewDevices_Content_AddDevice {
            get {
                return ResourceManager.GetString("Button_SelectNewDevices_Content_AddDevice", resourceCulture);
            }
        }
        
        public static string ComboBox_mahTextBoxHelper_Watermark_Search {
            get {
                return ResourceManager.GetString("ComboBox_mahTextBoxHelper_Watermark_Search", resourceCulture);
            }
        }
        
        public static string DataGridTextColumn_Header_Data {
            get {
                return ResourceManager.GetString("DataGridTextColumn_Header_Data", resourceCulture);
            }
        }
        
        public static string DataGridTextColumn_Header_Date {
            get {
                return ResourceManager.GetString("DataGridTextColumn_Header_Date", resourceCulture);
            }
        }
        
        public static string DataGridTextColumn_Header_Device {
            get {
                return ResourceManager.GetString("DataGridTextColumn_Header_Device", resourceCulture);
            }
        }
        
        public static string DataGridTextColumn_Header_Message {
            get {
                return ResourceManager.GetString("DataGridTextColumn_Header_Message", resourceCulture);
            }
        }
        
        public static string DataGridTextColumn_Header_Path {
            get {
                return ResourceManager.GetString("DataGridTextColumn_Header_Path", resourceCulture);
            }
        }
        
        public static string DataGridTextColumn_Header_Source {
            get {
                return ResourceManager.GetString("DataGridTextColumn_Header_Source", resourceCulture);
            }
        }
        
        public static string DataGridTextColumn_Header_Topics {
            get {
                return ResourceManager.GetString("DataGridTextColumn_Header_Topics", resourceCulture);
            }
        }
        
        public static string DisplayName_Text_Modulator {
            get {
                return ResourceManager.GetString("DisplayName_Text_Modulator", resourceCulture);
            }
        }
        
        public static string ExportDataToFile_ToolTip {
            get {
                return ResourceManager.GetString("ExportDataToFile_ToolTip", resourceCulture);
            }
        }
        
        public static string HamburgerMenuHeader_TextBlock_Text_Menu {
            get {
                return ResourceManager.GetString("HamburgerMenuHeader_TextBlock_Text_Menu", resourceCulture);
            }
        }
        
        public static string MenuItem_Header_ClearSearchHistory {
            get {
                return ResourceManager.GetString("MenuItem_Header_ClearSearchHistory", resourceCulture);
            }
        }
        
        public static string OpenProbePermission_OpenProbePermission_DisplayName {
            get {
                return ResourceManager.GetString("OpenProbePermission_OpenProbePermission_DisplayName", resourceCulture);
            }
        }
        
        public static string Probe_Error {
            get {
                return ResourceManager.GetString("Probe_Error", resourceCulture);
            }
        }
        
        public static string ProbeDeviceLink_ExecuteByPath_DeviceTelemetry {
            get {
                return ResourceManager.GetString("ProbeDeviceLink_ExecuteByPath_DeviceTelemetry", resourceCulture);
            }
        }
        
        public static string ProbeDeviceLink_ExecuteByPath_Error {
            get {
                return ResourceManager.GetString("ProbeDeviceLink_ExecuteByPath_Error", resourceCulture);
            }
        }
        
        public static string ProbeDeviceLink_ExecuteByPath_ErrorDescription {
            get {
                return ResourceManager.GetString("ProbeDeviceLink_ExecuteByPath_ErrorDescription", resourceCulture);
            }
        }
        
        public static string ProbeDeviceLink_ProbeDeviceLink_DisplayName {
            get {
                return ResourceManager.GetString("ProbeDeviceLink_ProbeDeviceLink_DisplayName", resourceCulture);
            }
        }
        
        public static string ProbeDeviceListViewModel_DisplayName_Sources {
            get {
                return ResourceManager.GetString("ProbeDeviceListViewModel_DisplayName_Sources", resourceCulture);
            }
        }
        
        public static string ProbeDeviceListViewModel_SelectNewDevices {
            get {
                return ResourceManager.GetString("ProbeDeviceListViewModel_SelectNewDevices", resourceCulture);
            }
        }
        
        public static string ProbeDeviceViewModel_OpenErrorLog_Log_ {
            get {
                return ResourceManager.GetString("ProbeDeviceViewModel_OpenErrorLog_Log_", resourceCulture);
            }
        }
        
        public static string ProbeListView_CopyMenuItem {
            get {
                return ResourceManager.GetString("ProbeListView_CopyMenuItem", resourceCulture);
            }
        }
        
        public static string ProbeListViewModel_Export_CsvDialogFilter {
            get {
                return ResourceManager.GetString("ProbeListViewModel_Export_CsvDialogFilter", resourceCulture);
            }
        }
        
        public static string ProbeListViewModel_Export_ExportError {
            get {
                return ResourceManager.GetString("ProbeListViewModel_Export_ExportError", resourceCulture);
            }
        }
        
        public static string ProbeListViewModel_Export_TelemFile {
            get {
                return ResourceManager.GetString("ProbeListViewModel_Export_TelemFile", resourceCulture);
            }
        }
        
        public static string ProbeListViewModel_Export_TelemFileFOrmat {
            get {
                return ResourceManager.GetString("ProbeListViewModel_Export_TelemFileFOrmat", resourceCulture);
            }
        }
        
        public static string ProbeListViewModel_ProbeListViewModel_Journal {
            get {
                return ResourceManager.GetString("ProbeListViewModel_ProbeListViewModel_Journal", resourceCulture);
            }
        }
        
        public static string ProbeWindowViewModel_AddDevice_Error {
            get {
                return ResourceManager.GetString("ProbeWindowViewModel_AddDevice_Error", resourceCulture);
            }
        }
        
        public static string ProbeWindowViewModel_ProbeWindowViewModel_Телеметрия {
            get {
                return ResourceManager.GetString("ProbeWindowViewModel_ProbeWindowViewModel_Телеметрия", resourceCulture);
            }
        }
        
        public static string StatusBar_Run_Text__from_ {
            get {
                return ResourceManager.GetString("StatusBar_Run_Text__from_", resourceCulture);
            }
        }
        
        public static string StatusBar_Run_Text_Events_ {
            get {
                return ResourceManager.GetString("StatusBar_Run_Text_Events_", resourceCulture);
            }
        }
        
        public static string TextBlock_Text_Connected {
            get {
                return ResourceManager.GetString("TextBlock_Text_Connected", resourceCulture);
            }
        }
        
        public static string TextBlock_Text_Connection___ {
            get {
                return ResourceManager.GetString("TextBlock_Text_Connection___", resourceCulture);
            }
        }
        
        public static string TextBlock_Text_DataSource {
            get {
                return ResourceManager.GetString("TextBlock_Text_DataSource", resourceCulture);
            }
        }
        
        public static string TextBlock_Text_DeviceAddress {
            get {
                return ResourceManager.GetString("TextBlock_Text_DeviceAddress", resourceCulture);
            }
        }
        
        public static string TextBlock_Text_DeviceType {
            get {
                return ResourceManager.GetString("TextBlock_Text_DeviceType", resourceCulture);
            }
        }
        
        public static string TextBlock_Text_Disconnected {
            get {
                return ResourceManager.GetString("TextBlock_Text_Disconnected", resourceCulture);
            }
        }
        
        public static string TextBlock_Text_DoNotTranslate {
            get {
                return ResourceManager.GetString("TextBlock_Text_DoNotTranslate", resourceCulture);
            }
        }
        
        public static string TextBlock_Text_Download {
            get {
                return ResourceManager.GetString("TextBlock_Text_Download", resourceCulture);
            }
        }
        
        public static string TextBlock_Text_ErrorCount {
            get {
                return ResourceManager.GetString("TextBlock_Text_ErrorCount", resourceCulture);
            }
        }
        
        public static string TextBlock_Text_Ignore_No {
            get {
                return ResourceManager.GetString("TextBlock_Text_Ignore_No", resourceCulture);
            }
        }
        
        public static string TextBlock_Text_Ignore_Yes {
            get {
                return ResourceManager.GetString("TextBlock_Text_Ignore_Yes", resourceCulture);
            }
        }
        
        public static string TextBlock_Text_Information {
            get {
                return ResourceManager.GetString("TextBlock_Text_Information", resourceCulture);
            }
        }
        
        public static string TextBlock_Text_MessageCount {
            get {
                return ResourceManager.GetString("TextBlock_Text_MessageCount", resourceCulture);
            }
        }
        
        public static string TextBlock_Text_MessageHistory {
            get {
                return ResourceManager.GetString("TextBlock_Text_MessageHistory", resourceCulture);
            }
        }
        
        public static string TextBlock_Text_ProfileSettings {
            get {
                return ResourceManager.GetString("TextBlock_Text_ProfileSettings", resourceCulture);
            }
        }
        
        public static string TextBlock_Text_SerialNumber {
            get {
                return ResourceManager.GetString("TextBlock_Text_SerialNumber", resourceCulture);
            }
        }
        
        public static string TextBlock_Text_State {
            get {
                return ResourceManager.GetString("TextBlock_Text_State", resourceCulture);
            }
        }
        
        public static string TextBlock_Text_Strategy {
            get {
                return ResourceManager.GetString("TextBlock_Text_Strategy", resourceCulture);
            }
        }
        
        public static string TextBlock_Text_TopicsList {
            get {
                return ResourceManager.GetString("TextBlock_Text_TopicsList", resourceCulture);
            }
        }
        
        public static string TextBlock_Text_Translate {
            get {
                return ResourceManager.GetString("TextBlock_Text_Translate", resourceCulture);
            }
        }
        
        public static string Window_ClearAll_ToolTip {
            get {
                return ResourceManager.GetString("Window_ClearAll_ToolTip", resourceCulture);
            }
        }
    }
}

namespace ElbeBex.Cpx {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан средством StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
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
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ElbeBex.Cpx.RS", typeof(RS).Assembly);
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
        ///   Ищет локализованную строку, похожую на Add_Device.
        /// </summary>
        public static string Button_Content_Add_Device {
            get {
                return ResourceManager.GetString("Button_Content_Add_Device", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на SaveToDevice.
        /// </summary>
        public static string Button_Content_SaveToDevice {
            get {
                return ResourceManager.GetString("Button_Content_SaveToDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на КК1.
        /// </summary>
        public static string ComplexViewModel_ComplexViewModel_Kit1 {
            get {
                return ResourceManager.GetString("ComplexViewModel_ComplexViewModel_Kit1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на КК2.
        /// </summary>
        public static string ComplexViewModel_ComplexViewModel_Kit2 {
            get {
                return ResourceManager.GetString("ComplexViewModel_ComplexViewModel_Kit2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на no_КК.
        /// </summary>
        public static string ComplexViewModel_ComplexViewModel_noKit {
            get {
                return ResourceManager.GetString("ComplexViewModel_ComplexViewModel_noKit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на &apos;Ошибка инициализации&apos;.
        /// </summary>
        public static string ComplexWindowViewModel_Init_ErrorCaption {
            get {
                return ResourceManager.GetString("ComplexWindowViewModel_Init_ErrorCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на &apos;Ошибка инициализации модуля. Причина: {0}&apos;.
        /// </summary>
        public static string ComplexWindowViewModel_Init_ErrorMsg {
            get {
                return ResourceManager.GetString("ComplexWindowViewModel_Init_ErrorMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на &apos;Произошла ошибка во время сохранения файла. Причина {0}&apos;.
        /// </summary>
        public static string ComplexWindowViewModel_SaveToDevice_ErrMsg {
            get {
                return ResourceManager.GetString("ComplexWindowViewModel_SaveToDevice_ErrMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на &apos;Ошибка сохранения&apos;.
        /// </summary>
        public static string ComplexWindowViewModel_SaveToDevice_ErrorCap {
            get {
                return ResourceManager.GetString("ComplexWindowViewModel_SaveToDevice_ErrorCap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на &apos;Модуль будет перезагружен, сохранить настройки?&apos;.
        /// </summary>
        public static string ComplexWindowViewModel_SaveToDevice_ReloadCap {
            get {
                return ResourceManager.GetString("ComplexWindowViewModel_SaveToDevice_ReloadCap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на &apos;Перезагрузить?&apos;.
        /// </summary>
        public static string ComplexWindowViewModel_SaveToDevice_ReloadMsg {
            get {
                return ResourceManager.GetString("ComplexWindowViewModel_SaveToDevice_ReloadMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройка комплексов КК1 и КК2....
        /// </summary>
        public static string CpxDeviceLink_CpxDeviceLink_Desc {
            get {
                return ResourceManager.GetString("CpxDeviceLink_CpxDeviceLink_Desc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройка комплексов.
        /// </summary>
        public static string CpxDeviceLink_CpxDeviceLink_Title {
            get {
                return ResourceManager.GetString("CpxDeviceLink_CpxDeviceLink_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка!.
        /// </summary>
        public static string CpxDeviceLink_Execute_Cap {
            get {
                return ResourceManager.GetString("CpxDeviceLink_Execute_Cap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Для настройки комплекса требуется MTestMonitor. Скачайте его.
        /// </summary>
        public static string CpxDeviceLink_Execute_Msg {
            get {
                return ResourceManager.GetString("CpxDeviceLink_Execute_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Модем W/C.
        /// </summary>
        public static string DisplayName_Text_Modulator_WC {
            get {
                return ResourceManager.GetString("DisplayName_Text_Modulator_WC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип устройства не распознан.
        /// </summary>
        public static string KitViewModel_AddDevice_UNKNOWN_DEVICE {
            get {
                return ResourceManager.GetString("KitViewModel_AddDevice_UNKNOWN_DEVICE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Добавить.
        /// </summary>
        public static string KitViewModel_AddNewDevice_AddBtn {
            get {
                return ResourceManager.GetString("KitViewModel_AddNewDevice_AddBtn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отмена.
        /// </summary>
        public static string KitViewModel_AddNewDevice_CancelBtn {
            get {
                return ResourceManager.GetString("KitViewModel_AddNewDevice_CancelBtn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выберите тип устройства.
        /// </summary>
        public static string KitViewModel_AddNewDevice_Caption {
            get {
                return ResourceManager.GetString("KitViewModel_AddNewDevice_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на мин..
        /// </summary>
        public static string MsToTimeConverter_Convert_Min {
            get {
                return ResourceManager.GetString("MsToTimeConverter_Convert_Min", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на мс..
        /// </summary>
        public static string MsToTimeConverter_Convert_Ms {
            get {
                return ResourceManager.GetString("MsToTimeConverter_Convert_Ms", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на сек..
        /// </summary>
        public static string MsToTimeConverter_Convert_Sec {
            get {
                return ResourceManager.GetString("MsToTimeConverter_Convert_Sec", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Configure the complex.
        /// </summary>
        public static string OpenCpxEditorPermission_OpenCpxEditorPermission_Name {
            get {
                return ResourceManager.GetString("OpenCpxEditorPermission_OpenCpxEditorPermission_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Внимание!.
        /// </summary>
        public static string Run_Text_Attention {
            get {
                return ResourceManager.GetString("Run_Text_Attention", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на (с):.
        /// </summary>
        public static string TextBlock_Run_Text__sec_ {
            get {
                return ResourceManager.GetString("TextBlock_Run_Text__sec_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Изменения вступят в силу после перезагрузки модуля. Повторить опрос, произвести настройку или перейти к следующей станции?.
        /// </summary>
        public static string TextBlock_Run_Text_AttentionMessage {
            get {
                return ResourceManager.GetString("TextBlock_Run_Text_AttentionMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Задержка между включением питания прибором и переключением его в режим:.
        /// </summary>
        public static string TextBlock_Run_Text_Delay_time_before_ {
            get {
                return ResourceManager.GetString("TextBlock_Run_Text_Delay_time_before_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Все время загрузки приборов доступны на рабочем комплексе.
        /// </summary>
        public static string TextBlock_Run_Text_Downloads {
            get {
                return ResourceManager.GetString("TextBlock_Run_Text_Downloads", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на, после переключения комплекса (с):.
        /// </summary>
        public static string TextBlock_Run_Text_Kit_sec_ {
            get {
                return ResourceManager.GetString("TextBlock_Run_Text_Kit_sec_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на и паузой между опросами (с):.
        /// </summary>
        public static string TextBlock_Run_Text_PauseAfter {
            get {
                return ResourceManager.GetString("TextBlock_Run_Text_PauseAfter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на после переключения комплекса (с):.
        /// </summary>
        public static string TextBlock_Run_Text_Power_sec_ {
            get {
                return ResourceManager.GetString("TextBlock_Run_Text_Power_sec_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Время перед запуском модуля (с):.
        /// </summary>
        public static string TextBlock_Run_Text_PowerOn {
            get {
                return ResourceManager.GetString("TextBlock_Run_Text_PowerOn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на и задержка перед выключением модуля (с):.
        /// </summary>
        public static string TextBlock_Run_Text_Shutdown {
            get {
                return ResourceManager.GetString("TextBlock_Run_Text_Shutdown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Время ожидания после переключения комплекса (с):.
        /// </summary>
        public static string TextBlock_Run_Text_Standby_time_after {
            get {
                return ResourceManager.GetString("TextBlock_Run_Text_Standby_time_after", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Переключение комплекса произойдет в случае возникновения ошибок..
        /// </summary>
        public static string TextBlock_Run_Text_Switching {
            get {
                return ResourceManager.GetString("TextBlock_Run_Text_Switching", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Время ожидания квитирования команды СтОтв после переключения комплекса (с):.
        /// </summary>
        public static string TextBlock_Run_Text_Waiting_Time_For_Evaluation_After_ {
            get {
                return ResourceManager.GetString("TextBlock_Run_Text_Waiting_Time_For_Evaluation_After_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на время ожидания квитирования команды СтОтв после переключения комплекса (с):.
        /// </summary>
        public static string TextBlock_Run_Text_WaitingTimeForEvaluationAfter {
            get {
                return ResourceManager.GetString("TextBlock_Run_Text_WaitingTimeForEvaluationAfter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Стратегия резервирования.
        /// </summary>
        public static string TextBlock_Text_BackupStrategy {
            get {
                return ResourceManager.GetString("TextBlock_Text_BackupStrategy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Холодный резерв.
        /// </summary>
        public static string TextBlock_Text_ColdReserve {
            get {
                return ResourceManager.GetString("TextBlock_Text_ColdReserve", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Направления.
        /// </summary>
        public static string TextBlock_Text_DIRECTION {
            get {
                return ResourceManager.GetString("TextBlock_Text_DIRECTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Горячий резерв.
        /// </summary>
        public static string TextBlock_Text_HotReserve {
            get {
                return ResourceManager.GetString("TextBlock_Text_HotReserve", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип комплекса.
        /// </summary>
        public static string TextBlock_Text_KitType {
            get {
                return ResourceManager.GetString("TextBlock_Text_KitType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не требовать исправности.
        /// </summary>
        public static string TextBlock_Text_Optional {
            get {
                return ResourceManager.GetString("TextBlock_Text_Optional", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Временные задержки.
        /// </summary>
        public static string TextBlock_Text_TimeDelays {
            get {
                return ResourceManager.GetString("TextBlock_Text_TimeDelays", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Указывает на то, что в КСА  этот объект будет  справочным (исправность его проверяться не будет); . 
        ///Если же прибор несправен – он не будет использоваться..
        /// </summary>
        public static string ToggleButton_ToolTip_Reserved {
            get {
                return ResourceManager.GetString("ToggleButton_ToolTip_Reserved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Переходить на резервный комплекс при неисправности приборов:.
        /// </summary>
        public static string ToggleSwitch_Header_ReuseFailKit {
            get {
                return ResourceManager.GetString("ToggleSwitch_Header_ReuseFailKit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на без обмена.
        /// </summary>
        public static string ToggleSwitch_OffLabel {
            get {
                return ResourceManager.GetString("ToggleSwitch_OffLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на обмен.
        /// </summary>
        public static string ToggleSwitch_OnLabel {
            get {
                return ResourceManager.GetString("ToggleSwitch_OnLabel", resourceCulture);
            }
        }
    }
}

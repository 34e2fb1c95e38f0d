namespace ElbeBex.Rcu {
    using System.Reflection;
    
    
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ElbeBex.Rcu.RS", typeof(RS).Assembly);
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
        ///   Ищет локализованную строку, похожую на Цетр управления.
        /// </summary>
        public static string ControlCenterDeviceLink_ControlCenterDeviceLink_Description {
            get {
                return ResourceManager.GetString("ControlCenterDeviceLink_ControlCenterDeviceLink_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Центр управления.
        /// </summary>
        public static string ControlCenterDeviceLink_ControlCenterDeviceLink_Title {
            get {
                return ResourceManager.GetString("ControlCenterDeviceLink_ControlCenterDeviceLink_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Закрыть.
        /// </summary>
        public static string Controls_WindowButtonCommands_Close {
            get {
                return ResourceManager.GetString("Controls_WindowButtonCommands_Close", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Развернуть.
        /// </summary>
        public static string Controls_WindowButtonCommands_Maximize {
            get {
                return ResourceManager.GetString("Controls_WindowButtonCommands_Maximize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Свернуть.
        /// </summary>
        public static string Controls_WindowButtonCommands_Minimize {
            get {
                return ResourceManager.GetString("Controls_WindowButtonCommands_Minimize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Восстановить.
        /// </summary>
        public static string Controls_WindowButtonCommands_Restore {
            get {
                return ResourceManager.GetString("Controls_WindowButtonCommands_Restore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вы действительно хотите запустить калибровку? .
        /// </summary>
        public static string FfmConfigViewModel_StartCalibration_Message {
            get {
                return ResourceManager.GetString("FfmConfigViewModel_StartCalibration_Message", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отсутствует.
        /// </summary>
        public static string FfmConfigViewModel_UpdateCalibrationState_Absence {
            get {
                return ResourceManager.GetString("FfmConfigViewModel_UpdateCalibrationState_Absence", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Калибровка.
        /// </summary>
        public static string FfmConfigViewModel_UpdateCalibrationState_Calibr {
            get {
                return ResourceManager.GetString("FfmConfigViewModel_UpdateCalibrationState_Calibr", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неудачная калибровка.
        /// </summary>
        public static string FfmConfigViewModel_UpdateCalibrationState_CalibrFail {
            get {
                return ResourceManager.GetString("FfmConfigViewModel_UpdateCalibrationState_CalibrFail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Захват.
        /// </summary>
        public static string FfmConfigViewModel_UpdateCalibrationState_Capture {
            get {
                return ResourceManager.GetString("FfmConfigViewModel_UpdateCalibrationState_Capture", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Готов.
        /// </summary>
        public static string FfmConfigViewModel_UpdateCalibrationState_Finish {
            get {
                return ResourceManager.GetString("FfmConfigViewModel_UpdateCalibrationState_Finish", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Низкий сигнал.
        /// </summary>
        public static string FfmConfigViewModel_UpdateCalibrationState_LowSignal {
            get {
                return ResourceManager.GetString("FfmConfigViewModel_UpdateCalibrationState_LowSignal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Поиск.
        /// </summary>
        public static string FfmConfigViewModel_UpdateCalibrationState_Search {
            get {
                return ResourceManager.GetString("FfmConfigViewModel_UpdateCalibrationState_Search", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неопределенно.
        /// </summary>
        public static string FfmConfigViewModel_UpdateCalibrationState_Unknown {
            get {
                return ResourceManager.GetString("FfmConfigViewModel_UpdateCalibrationState_Unknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка при записи конфигурации.
        /// </summary>
        public static string FfmConfigViewModel_UpdateConfig_ErrorCaption {
            get {
                return ResourceManager.GetString("FfmConfigViewModel_UpdateConfig_ErrorCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удолось записать конфигурацию.
        /// </summary>
        public static string FfmConfigViewModel_UpdateConfig_ErrorMessage {
            get {
                return ResourceManager.GetString("FfmConfigViewModel_UpdateConfig_ErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Внести изменения периодичности проведения калибровки? .
        /// </summary>
        public static string FfmConfigViewModel_WriteCalibPeriod_Message {
            get {
                return ResourceManager.GetString("FfmConfigViewModel_WriteCalibPeriod_Message", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Порог вхождения в резонанс.
        /// </summary>
        public static string FfmRttViewModel_EditDelay_Threshold {
            get {
                return ResourceManager.GetString("FfmRttViewModel_EditDelay_Threshold", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Редактирование СГМ.
        /// </summary>
        public static string FfmRttViewModel_EditSgm_Caption {
            get {
                return ResourceManager.GetString("FfmRttViewModel_EditSgm_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Введите новое значение СГМ:.
        /// </summary>
        public static string FfmRttViewModel_EditSgm_Message {
            get {
                return ResourceManager.GetString("FfmRttViewModel_EditSgm_Message", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Общие.
        /// </summary>
        public static string FfmRttViewModel_FfmRttViewModel_Common {
            get {
                return ResourceManager.GetString("FfmRttViewModel_FfmRttViewModel_Common", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на δf.
        /// </summary>
        public static string FfmRttViewModel_FfmRttViewModel_deltaFreq {
            get {
                return ResourceManager.GetString("FfmRttViewModel_FfmRttViewModel_deltaFreq", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на кГц.
        /// </summary>
        public static string FfmRttViewModel_FfmRttViewModel_DeltaFreqUnits {
            get {
                return ResourceManager.GetString("FfmRttViewModel_FfmRttViewModel_DeltaFreqUnits", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Мощность.
        /// </summary>
        public static string FfmRttViewModel_FfmRttViewModel_Power {
            get {
                return ResourceManager.GetString("FfmRttViewModel_FfmRttViewModel_Power", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на дБм.
        /// </summary>
        public static string FfmRttViewModel_FfmRttViewModel_PowerUnits {
            get {
                return ResourceManager.GetString("FfmRttViewModel_FfmRttViewModel_PowerUnits", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Mgм.
        /// </summary>
        public static string FfmRttViewModel_FfmRttViewModel_realFreq {
            get {
                return ResourceManager.GetString("FfmRttViewModel_FfmRttViewModel_realFreq", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на RGM.
        /// </summary>
        public static string FfmRttViewModel_FfmRttViewModel_rgm {
            get {
                return ResourceManager.GetString("FfmRttViewModel_FfmRttViewModel_rgm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Mdб.
        /// </summary>
        public static string FfmRttViewModel_FfmRttViewModel_sgm {
            get {
                return ResourceManager.GetString("FfmRttViewModel_FfmRttViewModel_sgm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на FFM.
        /// </summary>
        public static string FfmWindowViewModel_FfmWindowViewModel_DisplayName {
            get {
                return ResourceManager.GetString("FfmWindowViewModel_FfmWindowViewModel_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Редактирование широкого ILS.
        /// </summary>
        public static string ILSWindowViewModelBase_EditControl_DisplayName {
            get {
                return ResourceManager.GetString("ILSWindowViewModelBase_EditControl_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка.
        /// </summary>
        public static string ILSWindowViewModelBase_EditControl_ErrorCaption {
            get {
                return ResourceManager.GetString("ILSWindowViewModelBase_EditControl_ErrorCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось записать источник питания.
        /// </summary>
        public static string ILSWindowViewModelBase_EditControl_ErrorMessage {
            get {
                return ResourceManager.GetString("ILSWindowViewModelBase_EditControl_ErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Редактирование узкого ILS.
        /// </summary>
        public static string ILSWindowViewModelBase_EditNarrow_DisplayName {
            get {
                return ResourceManager.GetString("ILSWindowViewModelBase_EditNarrow_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка.
        /// </summary>
        public static string ILSWindowViewModelBase_EditNarrow_ErrorCaption {
            get {
                return ResourceManager.GetString("ILSWindowViewModelBase_EditNarrow_ErrorCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось записать узкий ILS.
        /// </summary>
        public static string ILSWindowViewModelBase_EditNarrow_ErrorMessage {
            get {
                return ResourceManager.GetString("ILSWindowViewModelBase_EditNarrow_ErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Редактирование широкого ILS. Netdac.
        /// </summary>
        public static string ILSWindowViewModelBase_EditWide_DisplayName {
            get {
                return ResourceManager.GetString("ILSWindowViewModelBase_EditWide_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка.
        /// </summary>
        public static string ILSWindowViewModelBase_EditWide_ErrorCaption {
            get {
                return ResourceManager.GetString("ILSWindowViewModelBase_EditWide_ErrorCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось записать широкий ILS.
        /// </summary>
        public static string ILSWindowViewModelBase_EditWide_ErrorMessage {
            get {
                return ResourceManager.GetString("ILSWindowViewModelBase_EditWide_ErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ILS.
        /// </summary>
        public static string ILSWindowViewModelBase_ILSWindowViewModelBase_DisplayName {
            get {
                return ResourceManager.GetString("ILSWindowViewModelBase_ILSWindowViewModelBase_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Общие.
        /// </summary>
        public static string ILSWindowViewModelBase_Init_DisplayName {
            get {
                return ResourceManager.GetString("ILSWindowViewModelBase_Init_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка.
        /// </summary>
        public static string ILSWindowViewModelBase_Init_ErrorCaption {
            get {
                return ResourceManager.GetString("ILSWindowViewModelBase_Init_ErrorCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не получается прочитать состояние управляющей программы.
        /// </summary>
        public static string ILSWindowViewModelBase_Init_ErrorMessage {
            get {
                return ResourceManager.GetString("ILSWindowViewModelBase_Init_ErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Процесс: Ошибка.
        /// </summary>
        public static string ILSWindowViewModelBase_Init_ErrorProcess {
            get {
                return ResourceManager.GetString("ILSWindowViewModelBase_Init_ErrorProcess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Процесс: Идет.
        /// </summary>
        public static string ILSWindowViewModelBase_Init_ProcessStart {
            get {
                return ResourceManager.GetString("ILSWindowViewModelBase_Init_ProcessStart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Процесс: Стоп.
        /// </summary>
        public static string ILSWindowViewModelBase_Init_ProcessStop {
            get {
                return ResourceManager.GetString("ILSWindowViewModelBase_Init_ProcessStop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Маркер.
        /// </summary>
        public static string MarkerWindowViewModel_MarkerWindowViewModel_DisplayName {
            get {
                return ResourceManager.GetString("MarkerWindowViewModel_MarkerWindowViewModel_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вы действительно хотите войти в режим КАЛИБРОВКА ?.
        /// </summary>
        public static string StartCalibration_EnterCalib {
            get {
                return ResourceManager.GetString("StartCalibration_EnterCalib", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выбор .
        /// </summary>
        public static string TabItem_Tab1_Header {
            get {
                return ResourceManager.GetString("TabItem_Tab1_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Конфигурация .
        /// </summary>
        public static string TabItem_Tab2_Header {
            get {
                return ResourceManager.GetString("TabItem_Tab2_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Среднее .
        /// </summary>
        public static string TextBlock_Avg {
            get {
                return ResourceManager.GetString("TextBlock_Avg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Частота .
        /// </summary>
        public static string TextBlock_Freq {
            get {
                return ResourceManager.GetString("TextBlock_Freq", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выбор канала: .
        /// </summary>
        public static string TextBlock_SelectChannel {
            get {
                return ResourceManager.GetString("TextBlock_SelectChannel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Состояние.
        /// </summary>
        public static string TextBlock_State {
            get {
                return ResourceManager.GetString("TextBlock_State", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Состояние.
        /// </summary>
        public static string TextBlock_State_Text {
            get {
                return ResourceManager.GetString("TextBlock_State_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Период, мес.
        /// </summary>
        public static string TextBlockCalibPeriod {
            get {
                return ResourceManager.GetString("TextBlockCalibPeriod", resourceCulture);
            }
        }
    }
}

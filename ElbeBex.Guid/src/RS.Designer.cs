namespace ElbeBex.Guid {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // Этот класс был автоматически создан программой StronglyTypedResourceBuilder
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
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ElbeBex.Guid.RS", typeof(RS).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса подстановки.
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
        ///   Ищет локализованную строку, похожую на Ошибка.
        /// </summary>
        public static string GuidEditorDeviceLink_Execute_Caption {
            get {
                return ResourceManager.GetString("GuidEditorDeviceLink_Execute_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Канадим не удалось сущность с EUI-вычислить..
        /// </summary>
        public static string GuidEditorDeviceLink_Execute_Message {
            get {
                return ResourceManager.GetString("GuidEditorDeviceLink_Execute_Message", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Открывает редактор GUID на указанном устройстве.
        /// </summary>
        public static string GuidEditorDeviceLink_GuidEditorDeviceLink_Description {
            get {
                return ResourceManager.GetString("GuidEditorDeviceLink_GuidEditorDeviceLink_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Редактор GUID.
        /// </summary>
        public static string GuidEditorDeviceLink_GuidEditorDeviceLink_Title {
            get {
                return ResourceManager.GetString("GuidEditorDeviceLink_GuidEditorDeviceLink_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дата доски:.
        /// </summary>
        public static string GuidWindow_date {
            get {
                return ResourceManager.GetString("GuidWindow_date", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Децимальный номер:.
        /// </summary>
        public static string GuidWindow_decimal {
            get {
                return ResourceManager.GetString("GuidWindow_decimal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на GUID опрашивался и найден как:.
        /// </summary>
        public static string GuidWindow_desc_1 {
            get {
                return ResourceManager.GetString("GuidWindow_desc_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Введите параметры, которые вам необходимо перезаписать и кнопку &quot;РЕДАКТИРОВАТЬ GUID&quot;. Номер доски будет записан в EEPROM устройства.. Используйте
        ///       эту кнопку , только если вы собираетесь писать совершенно новый GUID:.
        /// </summary>
        public static string GuidWindow_desc_10 {
            get {
                return ResourceManager.GetString("GuidWindow_desc_10", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на После этого, кнопка &quot;УСТАНОВИТЬ GUID&quot; будет становиться доступным для вас.
        /// </summary>
        public static string GuidWindow_desc_11 {
            get {
                return ResourceManager.GetString("GuidWindow_desc_11", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вы также можете поставить галочку &quot;Декаторинные префиксы и суффиксы везде&quot;, чтобы записать новый децимальный номер с префиксами и суффиксами, которые вы уже вводитесь в полях ввода
        ///       Децимального номера, Revision и Номера ПО.
        /// </summary>
        public static string GuidWindow_desc_12 {
            get {
                return ResourceManager.GetString("GuidWindow_desc_12", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не станет ставить галочку, и оставьте поля ввода пустыми, если вы не собираетесь записать новый Децимальный номер, Revision или Номер ПО, и остаются уверены, что эта информация уже .
        ///       правильно записывается в EEPROM на доске. Сводный подсчет рассчитывается автоматически.
        /// </summary>
        public static string GuidWindow_desc_13 {
            get {
                return ResourceManager.GetString("GuidWindow_desc_13", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Когда вы уверены, что вся информация верна, нажмите кнопку &quot;Сохранить GUID&quot;, чтобы записать новый GUID в EEPROM.. После этого перезагрузка требуется, чтобы изменения вступили в силу..
        /// </summary>
        public static string GuidWindow_desc_14 {
            get {
                return ResourceManager.GetString("GuidWindow_desc_14", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на и перезаписывать их (без кнопок). В этом случае записанный номер должен выглядеть так:.
        /// </summary>
        public static string GuidWindow_desc_2 {
            get {
                return ResourceManager.GetString("GuidWindow_desc_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на В случае, если записанный номер не соответствует этой схеме, пользователь может записать корректный номер, используя кнопку &quot;РЕДАКТИРОВАТЬ GUID&quot;. Это отобразит
        ///       информацию о доске. Затем пользователь может ввести необходимые префиксы и суффиксы с помощью кнопок из списка или только вводя их в поля ввода.
        /// </summary>
        public static string GuidWindow_desc_3 {
            get {
                return ResourceManager.GetString("GuidWindow_desc_3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Децимальный номер, номер ПО и номера ПО (таблица прошивки) создаются по следующей схеме:.
        /// </summary>
        public static string GuidWindow_desc_4 {
            get {
                return ResourceManager.GetString("GuidWindow_desc_4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на [05][дд][0Т][0Н][0S][мм][1Y][ГГГГ][1R][ДД][53][ССССС][47][ССССС]PP.
        /// </summary>
        public static string GuidWindow_desc_5 {
            get {
                return ResourceManager.GetString("GuidWindow_desc_5", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Таким образом, если, например, текущая доска имеет следующую информацию:.
        /// </summary>
        public static string GuidWindow_desc_6 {
            get {
                return ResourceManager.GetString("GuidWindow_desc_6", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Раздел номер = 07458; префикс: TN0S ; суффикс: -01 .
        /// </summary>
        public static string GuidWindow_desc_7 {
            get {
                return ResourceManager.GetString("GuidWindow_desc_7", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ред Нет. = 03; префикс: 0T ; суффикс: ноль (0).
        /// </summary>
        public static string GuidWindow_desc_8 {
            get {
                return ResourceManager.GetString("GuidWindow_desc_8", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на SW Номер = 78767 ; префикс: T0; суффикс: -0x01 .
        /// </summary>
        public static string GuidWindow_desc_9 {
            get {
                return ResourceManager.GetString("GuidWindow_desc_9", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Eui-64%.
        /// </summary>
        public static string GuidWindow_guid {
            get {
                return ResourceManager.GetString("GuidWindow_guid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Номер доски:.
        /// </summary>
        public static string GuidWindow_number {
            get {
                return ResourceManager.GetString("GuidWindow_number", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Revision:.
        /// </summary>
        public static string GuidWindow_rev {
            get {
                return ResourceManager.GetString("GuidWindow_rev", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сохранить GUID.
        /// </summary>
        public static string GuidWindow_save {
            get {
                return ResourceManager.GetString("GuidWindow_save", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Серийный номер:.
        /// </summary>
        public static string GuidWindow_sn {
            get {
                return ResourceManager.GetString("GuidWindow_sn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сводной суммы (байты 27-28, из 32):.
        /// </summary>
        public static string GuidWindow_summ {
            get {
                return ResourceManager.GetString("GuidWindow_summ", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Редактировать GUID.
        /// </summary>
        public static string GuidWindow_update {
            get {
                return ResourceManager.GetString("GuidWindow_update", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выпуск ПО:.
        /// </summary>
        public static string GuidWindow_version {
            get {
                return ResourceManager.GetString("GuidWindow_version", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Серийный номер (время, когда Гуид была назначена):.
        /// </summary>
        public static string GuidWindowView_SN_about {
            get {
                return ResourceManager.GetString("GuidWindowView_SN_about", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка инициализации GuidWindowView.
        /// </summary>
        public static string GuidWindowViewModel_Init_ErrorCap {
            get {
                return ResourceManager.GetString("GuidWindowViewModel_Init_ErrorCap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось инициализировать GuidWindow. Пожалуйста, перезапустите окно..
        /// </summary>
        public static string GuidWindowViewModel_Init_ErrorMsg {
            get {
                return ResourceManager.GetString("GuidWindowViewModel_Init_ErrorMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось прочитать / записать GUID с устройства. Проверьте ваше соединение и попробуйте ещё раз. 
        ///Если ошибка сохраняется, устройство не отвечает или проблемы с Роутером. Попробуйте использовать другие устройства с этим Роутером или 
        ///используйте устройства с другими Роутерами, с которыми столкнулись этой проблемы..
        /// </summary>
        public static string GuidWindowViewModel_Update_ErrorMsg {
            get {
                return ResourceManager.GetString("GuidWindowViewModel_Update_ErrorMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на GuidWindowViewModel.
        /// </summary>
        public static string GuidWindowViewModel_Window_DisplayName {
            get {
                return ResourceManager.GetString("GuidWindowViewModel_Window_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Редактировать GUID.
        /// </summary>
        public static string OpenGuidEditorPermission_OpenGuidEditorPermission_DisplayName {
            get {
                return ResourceManager.GetString("OpenGuidEditorPermission_OpenGuidEditorPermission_DisplayName", resourceCulture);
            }
        }
    }
}

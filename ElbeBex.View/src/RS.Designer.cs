namespace ElbeBex.View {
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ElbeBex.View.RS", typeof(RS).Assembly);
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
        ///   Ищет локализованную строку, похожую на Дата сборки:.
        /// </summary>
        public static string AboutBox_BuildDate_DisplayName {
            get {
                return ResourceManager.GetString("AboutBox_BuildDate_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Очистить историю.
        /// </summary>
        public static string Button_ToolTip_Clear_Messages {
            get {
                return ResourceManager.GetString("Button_ToolTip_Clear_Messages", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Экспортировать.
        /// </summary>
        public static string Button_ToolTip_Export {
            get {
                return ResourceManager.GetString("Button_ToolTip_Export", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на поиск.
        /// </summary>
        public static string ComboBox_TextBoxHelper_Watermark_Search {
            get {
                return ResourceManager.GetString("ComboBox_TextBoxHelper_Watermark_Search", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дата/Время.
        /// </summary>
        public static string DataGridTextColumn_Header_Date {
            get {
                return ResourceManager.GetString("DataGridTextColumn_Header_Date", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сообщение.
        /// </summary>
        public static string DataGridTextColumn_Header_Message {
            get {
                return ResourceManager.GetString("DataGridTextColumn_Header_Message", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Источник.
        /// </summary>
        public static string DataGridTextColumn_Header_Source {
            get {
                return ResourceManager.GetString("DataGridTextColumn_Header_Source", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Закрыть.
        /// </summary>
        public static string HamburgerWindowView_Close {
            get {
                return ResourceManager.GetString("HamburgerWindowView_Close", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Развернуть.
        /// </summary>
        public static string HamburgerWindowView_Maximize {
            get {
                return ResourceManager.GetString("HamburgerWindowView_Maximize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Свернуть.
        /// </summary>
        public static string HamburgerWindowView_Minimize {
            get {
                return ResourceManager.GetString("HamburgerWindowView_Minimize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Восстановить.
        /// </summary>
        public static string HamburgerWindowView_Restore {
            get {
                return ResourceManager.GetString("HamburgerWindowView_Restore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ВВЕДИТЕ ПАРОЛЬ.
        /// </summary>
        public static string LoginDialogView_DisplayName {
            get {
                return ResourceManager.GetString("LoginDialogView_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка.
        /// </summary>
        public static string LogMessageTypeHelper_GetDisplayName_Error {
            get {
                return ResourceManager.GetString("LogMessageTypeHelper_GetDisplayName_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Информация.
        /// </summary>
        public static string LogMessageTypeHelper_GetDisplayName_Info {
            get {
                return ResourceManager.GetString("LogMessageTypeHelper_GetDisplayName_Info", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Предупреждение.
        /// </summary>
        public static string LogMessageTypeHelper_GetDisplayName_Warning {
            get {
                return ResourceManager.GetString("LogMessageTypeHelper_GetDisplayName_Warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Логи.
        /// </summary>
        public static string LogViewerWindowViewModel_Export_Caption {
            get {
                return ResourceManager.GetString("LogViewerWindowViewModel_Export_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дата/Время.
        /// </summary>
        public static string LogViewerWindowViewModel_Export_DateTime {
            get {
                return ResourceManager.GetString("LogViewerWindowViewModel_Export_DateTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Все файлы (*.log.csv)|*.log.csv.
        /// </summary>
        public static string LogViewerWindowViewModel_Export_Filter {
            get {
                return ResourceManager.GetString("LogViewerWindowViewModel_Export_Filter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сообщение.
        /// </summary>
        public static string LogViewerWindowViewModel_Export_Message {
            get {
                return ResourceManager.GetString("LogViewerWindowViewModel_Export_Message", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сообщение.
        /// </summary>
        public static string LogViewerWindowViewModel_Export_MessageColumn {
            get {
                return ResourceManager.GetString("LogViewerWindowViewModel_Export_MessageColumn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Источник.
        /// </summary>
        public static string LogViewerWindowViewModel_Export_Source {
            get {
                return ResourceManager.GetString("LogViewerWindowViewModel_Export_Source", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип.
        /// </summary>
        public static string LogViewerWindowViewModel_Export_TypeDisplayName {
            get {
                return ResourceManager.GetString("LogViewerWindowViewModel_Export_TypeDisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Очистить историю.
        /// </summary>
        public static string MenuItem_Header_ClearHistory {
            get {
                return ResourceManager.GetString("MenuItem_Header_ClearHistory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на  с.
        /// </summary>
        public static string StatusBar_TextBlock_Run_Text_from_ {
            get {
                return ResourceManager.GetString("StatusBar_TextBlock_Run_Text_from_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на  записей: отображено.
        /// </summary>
        public static string StatusBar_TextBlock_Run_Text_Messages_ {
            get {
                return ResourceManager.GetString("StatusBar_TextBlock_Run_Text_Messages_", resourceCulture);
            }
        }
    }
}

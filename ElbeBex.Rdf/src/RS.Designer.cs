namespace ElbeBex.Rdf {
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
    internal class RS {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal RS() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, используемый этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ElbeBex.Rdf.RS", typeof(RS).Assembly);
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
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, подобной Подключен к {0}.
        /// </summary>
        internal static string Arp95RdfExporter_TryConnect_ConnectedTo {
            get {
                return ResourceManager.GetString("Arp95RdfExporter_TryConnect_ConnectedTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, подобной Не задан порт RDF..
        /// </summary>
        internal static string Arp95RdfExporter_TryConnect_PortNotSelected {
            get {
                return ResourceManager.GetString("Arp95RdfExporter_TryConnect_PortNotSelected", resourceCulture);
            }
        }

        /// <summary>
        ///   Поиск локализованной строки, подобной СЕТЬ: {0}&#xA;IP адрес исполнительного устройства: {1}&#xA;IP адрес RDF-сервера: {2}&#xA;Порт RDF-сервера: {3}&#xA;Tag RDF: {4}.
        /// </summary>
        internal static string Arp95Settings_ToString {
            get {
                return ResourceManager.GetString("Arp95Settings_ToString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, подобной Передача файла.
        /// </summary>
        internal static string RdfDeviceLink_Execute_Cap {
            get {
                return ResourceManager.GetString("RdfDeviceLink_Execute_Cap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, подобной Выбрать устройство с каким настроить связь?&#xA;&#xA;{0}&#xA;&#xA;.
        /// </summary>
        internal static string RdfDeviceLink_Execute_Msg {
            get {
                return ResourceManager.GetString("RdfDeviceLink_Execute_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, подобной Между исполнительным устройством и локальным файлом.
        /// </summary>
        internal static string RdfDeviceLink_RdfDeviceLink_Desc {
            get {
                return ResourceManager.GetString("RdfDeviceLink_RdfDeviceLink_Desc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, подобной Связь с CHL.
        /// </summary>
        internal static string RdfDeviceLink_RdfDeviceLink_Title {
            get {
                return ResourceManager.GetString("RdfDeviceLink_RdfDeviceLink_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, подобной RDF-файл сигнальной схемы.
        /// </summary>
        internal static string RdfExportViewModel_RdfExportViewModel_DisplayName {
            get {
                return ResourceManager.GetString("RdfExportViewModel_RdfExportViewModel_DisplayName", resourceCulture);
            }
        }

        /// <summary>
        ///   Поиск локализованной строки, подобной UDP.
        /// </summary>
        internal static string RdfUdpExportItemViewModel_RdfUdpExportItemViewModel_DisplayName {
            get {
                return ResourceManager.GetString("RdfUdpExportItemViewModel_RdfUdpExportItemViewModel_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, подобной &lt;a&gt;RDF&lt;/a&gt; : {0} - {1}.
        /// </summary>
        internal static string TcpIpRdfExporter_InternalUpdateCustomSettings_Desc {
            get {
                return ResourceManager.GetString("TcpIpRdfExporter_InternalUpdateCustomSettings_Desc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, подобной Ошибка настроек RDF.
        /// </summary>
        internal static string TcpIpRdfExporter_InternalUpdateCustomSettings_Error {
            get {
                return ResourceManager.GetString("TcpIpRdfExporter_InternalUpdateCustomSettings_Error", resourceCulture);
            }
        }

        /// <summary>
        ///   Поиск локализованной строки, подобной Невозможно получить доступ к логическому источнику данных: RdfSettings..
        /// </summary>
        internal static string TcpIpRdfExporter_InternalUpdateCustomSettings_LoggerError {
            get {
                return ResourceManager.GetString("TcpIpRdfExporter_InternalUpdateCustomSettings_LoggerError", resourceCulture);
            }
        }

        /// <summary>
        ///   Поиск локализованной строки, подобной Ошибка создания сокета: {0}.
        /// </summary>
        internal static string TcpIpRdfExporter_LoadNewSettings_SocketError {
            get {
                return ResourceManager.GetString("TcpIpRdfExporter_LoadNewSettings_SocketError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, подобной IP-адрес конфигурационного сервера: {0}.
        /// </summary>
        internal static string TcpIpRdfExporter_UpdateDescription {
            get {
                return ResourceManager.GetString("TcpIpRdfExporter_UpdateDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, подобной Выберите кнопку &apos;Выгрузить CRC&apos; на вкладке &apos;Прибор&apos;.
        /// </summary>
        internal static string TcpIpRdfExporter_UpdateDescription_Wait {
            get {
                return ResourceManager.GetString("TcpIpRdfExporter_UpdateDescription_Wait", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, подобной СЕТЬ: {0}&#xA;IP адрес исполнительного устройства: {1}&#xA;IP адрес сервера: {2}&#xA;Порт RDF-сервера: {3}&#xA;Tag RDF: {4}.
        /// </summary>
        internal static string TcpIpRdfSettings_ToString {
            get {
                return ResourceManager.GetString("TcpIpRdfSettings_ToString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, подобной Очистку приборной памяти выполнил.
        /// </summary>
        internal static string UploadFileViewModel_Clear_ClearComplete {
            get {
                return ResourceManager.GetString("UploadFileViewModel_Clear_ClearComplete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, подобной Вы действительно хотите очистить память прибора?.
        /// </summary>
        internal static string UploadFileViewModel_Clear_Message {
            get {
                return ResourceManager.GetString("UploadFileViewModel_Clear_Message", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, подобной Выберите файл.
        /// </summary>
        internal static string UploadFileViewModel_SelectFile_Caption {
            get {
                return ResourceManager.GetString("UploadFileViewModel_SelectFile_Caption", resourceCulture);
            }
        }

        /// <summary>
        ///   Поиск локализованной строки, подобной Загрузка.
        /// </summary>
        internal static string UploadFileViewModel_SelectFile_ErrorCaption {
            get {
                return ResourceManager.GetString("UploadFileViewModel_SelectFile_ErrorCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, подобной {0}: Имя файла = {1} Размер = {2} KB.
        /// </summary>
        internal static string UploadFileViewModel_SelectFile_FileName {
            get {
                return ResourceManager.GetString("UploadFileViewModel_SelectFile_FileName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, подобной Файл не выбран..
        /// </summary>
        internal static string UploadFileViewModel_SelectFile_FileNotSelected {
            get {
                return ResourceManager.GetString("UploadFileViewModel_SelectFile_FileNotSelected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, подобной Выполнить выбор файла для загрузки в прибор?.
        /// </summary>
        internal static string UploadFileViewModel_SelectFile_SelectFile {
            get {
                return ResourceManager.GetString("UploadFileViewModel_SelectFile_SelectFile", resourceCulture);
            }
        }

        /// <summary>
        ///   Поиск локализованной строки, подобной Загрузил: {0}.
        /// </summary>
        internal static string UploadFileViewModel_SelectFile_UploadComplete {
            get {
                return ResourceManager.GetString("UploadFileViewModel_SelectFile_UploadComplete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, подобной Загрузка файлов в прибор.
        /// </summary>
        internal static string UploadFileViewModel_UploadFileViewModel_DisplayName {
            get {
                return ResourceManager.GetString("UploadFileViewModel_UploadFileViewModel_DisplayName", resourceCulture);
            }
        }
    }
}

namespace ElbeBex.Infra
{
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Для добавления или удаления члена измените файл .ResX и перезапустите ResGen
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ElbeBex.Infra.RS", typeof(RS).Assembly);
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
        
        public static string Button_Save_Content_Apply {
            get {
                return ResourceManager.GetString("Button_Save_Content_Apply", resourceCulture);
            }
        }
        
        public static string InfraWindowViewModel_Update_Caption_UpdateError {
            get {
                return ResourceManager.GetString("InfraWindowViewModel_Update_Caption_UpdateError", resourceCulture);
            }
        }
        
        public static string InfraWindowViewModel_Update_Message_UpdateError {
            get {
                return ResourceManager.GetString("InfraWindowViewModel_Update_Message_UpdateError", resourceCulture);
            }
        }
        
        public static string InfraWindowViewModel_Validate_AttachmentsNmberErrorMessage {
            get {
                return ResourceManager.GetString("InfraWindowViewModel_Validate_AttachmentsNmberErrorMessage", resourceCulture);
            }
        }
        
        public static string InfraWindowViewModel_Validate_IncorrectCharactersErrorMessage {
            get {
                return ResourceManager.GetString("InfraWindowViewModel_Validate_IncorrectCharactersErrorMessage", resourceCulture);
            }
        }
        
        public static string InfraWindowViewModel_Validate_LenghtStringErrorMessage {
            get {
                return ResourceManager.GetString("InfraWindowViewModel_Validate_LenghtStringErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Configuring network identity.
        /// </summary>
        /// <remarks>
        ///   Permission to configuring network controller identity.
        /// </remarks>
        public static string OpenInfraPermission_OpenInfraPermission_SetNetworkDeviceName {
            get {
                return ResourceManager.GetString("OpenInfraPermission_OpenInfraPermission_SetNetworkDeviceName", resourceCulture);
            }
        }
        
        public static string TextBlock_Run_Text_Attention_ {
            get {
                return ResourceManager.GetString("TextBlock_Run_Text_Attention_", resourceCulture);
            }
        }
        
        public static string TextBlock_Run_Text_Attention_Message {
            get {
                return ResourceManager.GetString("TextBlock_Run_Text_Attention_Message", resourceCulture);
            }
        }
        
        public static string TextBlock_Run_Text_Message1 {
            get {
                return ResourceManager.GetString("TextBlock_Run_Text_Message1", resourceCulture);
            }
        }
        
        public static string TextBlock_Run_Text_Message2 {
            get {
                return ResourceManager.GetString("TextBlock_Run_Text_Message2", resourceCulture);
            }
        }
        
        public static string TextBlock_Run_Text_Message3 {
            get {
                return ResourceManager.GetString("TextBlock_Run_Text_Message3", resourceCulture);
            }
        }
        
        public static string TextBlock_Text_DeviceName {
            get {
                return ResourceManager.GetString("TextBlock_Text_DeviceName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Device name.
        /// </summary>
        public static string TextBlock_Text_network_name {
            get {
                return ResourceManager.GetString("TextBlock_Text_network_name", resourceCulture);
            }
        }
    }
}

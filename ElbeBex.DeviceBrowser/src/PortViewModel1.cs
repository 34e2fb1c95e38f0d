using System;
using Caliburn.Micro;
using ElbeBex.Core.Extentions;
using ElbeBex.UrbNet;

namespace ElbeBex.DeviceBrowser
{
    /// <summary>
    ///  Предоставление виртуального порта в работающей иконации УРБ.Net
    /// </summary>
    public class PortViewModel1 : Screen
    {
        /// <summary>
        /// Информация о текущем виртуальном порте
        /// </summary>
        private PortInfo _info;

        /// <summary>
        /// Информация о текущем виртуальном порте
        /// </summary>
        public PortInfo Info
        {
            get => _info;
            set
            {
                // Every assignment rebuilds the text. A null value would throw in
                // InternalUpdateInfo.
                _info = value;
                InternalUpdateInfo();
            }
        }

        /// <summary>
        /// Обновить текстовую информация о порте
        /// </summary>
        private void InternalUpdateInfo()
        {
            
            switch (_info.Settings.Type)
            {
                // Serial ports are named by their connection string, UDP ports are shown as
                // "Ethernet", and other types use the type name itself.
                case "Serial":
                    DisplayName = _info.Settings.ConnectionString;
                    break;
                case "UDP":
                    DisplayName = "Ethernet";
                    break;
                default:
                    DisplayName = _info.Settings.Type;
                    break;
            }

            IsConnected = _info.IsConnected;
            // An empty connection string gives null, so the format leaves that slot blank instead
            // of showing a bare label.
            var conn = _info.Settings.ConnectionString.IsEmpty() ? null : $"{Properties.Resources.PortViewModel1_InternalUpdateInfo_Connection}{_info.Settings.ConnectionString}";
            State = string.Format(Properties.Resources.PortViewModel1_InternalUpdateInfo_Address_State, _info.Settings.Address, _info.IsConnected ? Properties.Resources.PortViewModel1_InternalUpdateInfo_Connected : Properties.Resources.PortViewModel1_InternalUpdateInfo_Disconnected, conn);
        }

        /// <summary>
        /// Строковая информация о порте 
        /// </summary>
        private string _state;

        /// <summary>
        /// Строковая информация о порте 
        /// </summary>
        public string State
        {
            get => _state;
            set
            {
                if (value == _state) return;
                _state = value;
                NotifyOfPropertyChange(() => State);
            }
        }

        /// <summary>
        /// подключен ли порт
        /// </summary>
        private bool _isConnected;

        /// <summary>
        /// подключен ли порт
        /// </summary>
        public bool IsConnected
        {
            get => _isConnected;
            set
            {
                if (value.Equals(_isConnected)) return;
                _isConnected = value;
                NotifyOfPropertyChange(() => IsConnected);
            }
        }

        public void Pause()
        {
        }
    }
}

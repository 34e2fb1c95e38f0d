using System.Collections.Generic;

namespace ElbeBex.UrbNet
{
    /// <summary>
    /// Основные параметры для индикационного щита
    /// </summary>
    public class IndicationPanelSetting
    {
        /// <summary>
        /// Имя последовательнйо консоли
        /// </summary>
        public string SerialPortName { get; set; }
        /// <summary>
        /// Путь к кофигу устройства на узле, передающему сообщения о состоянии устройства на направлении 1
        /// </summary>
        public string DevicePathDirection1 { get; set; }
        /// <summary>
        /// Путь к кофигу устройства на узле, передающему сообщения о состоянии устройства на направлении 2
        /// </summary>
        public string DevicePathDirection2 { get; set; }
    }

    /// <summary>
    /// Параметры настроек для служебных объектов, запускаемых Node-Process-Service 
    ///     - индикационный щит - IndicationPanelServiceSettings
    /// </summary>
    public class IndicationPanelServiceSettings
    {
        /// <summary>
        /// Items starts as an empty list, so settings with no panels enumerate as empty rather than
        /// null. A deserializer that assigns Items can still replace it, including with null.
        /// </summary>
        public IndicationPanelServiceSettings()
        {
            Items = new List<IndicationPanelSetting>();
        }
        /// <summary>
        /// Установленные параметры индикационного щита
        /// </summary>
        public List<IndicationPanelSetting> Items { get; set; }
    }

    /// <summary>
    /// Информация о состоянии индикации
    /// </summary>
    public class IndicationPanelStateInfo
    {
        /// <summary>
        /// Id
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Имя последовательнйо консоли
        /// </summary>
        public string SerialPortName { get; internal set; }
        /// <summary>
        /// Ошибка доступа к последовательному порту
        /// </summary>
        public bool IsSerialPortError { get; set; }
        /// <summary>
        /// Ошибка передачи данных: переполнение буфера драйвера / доступ к последовательному порту
        /// </summary>
        public bool IsSendPacketError { get; set; }
        /// <summary>
        /// Путь к кофигу устройства на узле, передающему сообщения о состоянии устройства на направлении 1
        /// </summary>
        public string Direction1Path { get; set; }
        /// <summary>
        /// Ошибка получения состояния для направления 1
        /// </summary>
        public bool IsDirection1Error { get; set; }
        /// <summary>
        /// Имя устройства обслуживающего направления 1
        /// </summary>
        public string Direction1DeviceTitle { get; set; }
        /// <summary>
        /// Состояние изделия обслуживающего направления 1
        /// </summary>
        public IndicationPanelState Direction1State { get; set; }
        /// <summary>
        /// Ошибка получения состояния для направления 2
        /// </summary>
        public bool IsDirection2Error { get; set; }
        /// <summary>
        /// Путь к кофигу устройства на узле, передающему сообщения о состоянии устройства на направлении 2
        /// </summary>
        public string Direction2Path { get; set; }
        /// <summary>
        /// Имя устройства обслуживающего направления 2
        /// </summary>
        public string Direction2DeviceTitle { get; set; }
        /// <summary>
        /// Состояние изделия обслуживающего направления 2
        /// </summary>
        public IndicationPanelState Direction2State { get; set; }
        /// <summary>
        /// Выполняется режим тестирования
        /// </summary>
        public bool IsTestEnabled { get; set; }
        /// <summary>
        /// Тестирование выполнено с ошибкой
        /// </summary>
        public bool IsTestError { get; set; }
    }
}

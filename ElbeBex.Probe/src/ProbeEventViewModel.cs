/*
 * Turns one probe message into display rows for the journal grid: time, device, path, source,
 * text, data and topic labels. The constructor picks one of two paths. A message carrying a
 * PayloadMessage is treated as a proxy, and each field joins the outer and inner values with " ⚫
 * ". Any other message is shown directly. On either path, a non-empty exception log marks the row
 * invalid and shows the exception messages instead of the normal text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using Tormeno.Net;
using TELSAVEL.Net.Services.Probe;
using TELSAVEL.Net.Services.Probe.Driver;
using Message = TELSAVEL.Net.Services.Probe.Driver.Message;

namespace ElbeBex.Probe
{
    public class ProbeEventViewModel : Screen
    {
        private string _displayText;

        public ProbeEventViewModel(iMessage message)
        {
            // The presence of a payload alone decides the proxy layout. Neither path is run for
            // both.
            if (message.PayloadMessage != null)
            {
                FillProxyMessage(message); 
                return;
            }
            FillMessage(message);
        }

        private string GetDeviceType(iMessage message)
        {
            // Falls back to the sender's Vid when the message has no Probe or the device title is
            // null.
            return message.Probe?.Device.Desc.Title ?? message.SourceMessage.SenderVid.ToString();
        }

        private string GetDataSourceName(iMessage message)
        {
            // The casts are explicit. DataSource must be null or an iDescriptionEntity, and
            // SourceMessage must be a driver Message, or an InvalidCastException is thrown. If
            // DataSource is null, the fallback reads, for example, "PROBE ID: 7".
            return ((iDescriptionEntity)message.DataSource)?.Title ?? $"PROBE ID: {((Message)message.SourceMessage).ProbeID}";
        }

        private void FillProxyMessage(iMessage message)
        {
            // Data and DevicePath come from the inner message only, while device, source and time
            // show both layers.
            Data = message.PayloadMessage.Data?.ToString();
            DeviceType = $"{GetDeviceType(message)} ⚫ {GetDeviceType(message.PayloadMessage)}";
            DevicePath = message.PayloadMessage.SourceMessage.SenderPath.ToString();
            DataSourceName = $"{GetDataSourceName(message)} ⚫ {GetDataSourceName(message.PayloadMessage)}";
            DateTime = $"{DateToString(message.Time)} ⚫ {DateToString(message.PayloadMessage.Time)}";
            Topics = new List<LabelViewModel>();
            // If the outer message failed, its raw topic mask is shown in hex as the only label
            // (255 becomes "0xFF"), and the payload is ignored.
            if (!((iExceptionLogger<Exception>)message).ExceptionLog.Empty)
            {
                IsInvalid = true;
                DisplayText = string.Join("\n", ((iExceptionLogger<Exception>)message).ExceptionLog.Exceptions.Select(_ => _.Message));
                Topics.Add(new LabelViewModel {DisplayName = $"0x{((Message)message.SourceMessage).Topics:X}"});
                return;
            }
            foreach (var t in message.Topics)
            {
                Topics.Add( new LabelViewModel { DisplayName = t.Title } ); 
            }

            
            // The outer topics are already added at this point. A failing payload keeps them but
            // adds none of its own.
            if (!message.PayloadMessage.ExceptionLog.Empty)
            {
                IsInvalid = true;
                DisplayText = string.Join("\n", message.PayloadMessage.ExceptionLog.Exceptions.Select(_ => _.Message));
                return;
            }

            DisplayText = message.PayloadMessage.DisplayText;
            foreach (var t in message.PayloadMessage.Topics)
            {
                Topics.Add(new LabelViewModel { DisplayName = t.Title });
            }
        }

        private void FillMessage(iMessage message)
        {
            DeviceType = GetDeviceType(message);
            Data = message.Data?.ToString();
            DevicePath = message.SourceMessage.SenderPath.ToString();
            DataSourceName = GetDataSourceName(message);
            DateTime = DateToString(message.Time);
            // Only the exception-free branch keeps DisplayText from the message. The failing
            // branch replaces the topic names with a single hex label of the raw mask.
            if (((iExceptionLogger<Exception>)message).ExceptionLog.Empty)
            {
                DisplayText = message.DisplayText;
                Topics = new List<LabelViewModel>(
                    message.Topics.Select(e=> new LabelViewModel { DisplayName = e.Title }));
            }
            else
            {
                IsInvalid = true;
                DisplayText = string.Join("\n", ((iExceptionLogger<Exception>)message).ExceptionLog.Exceptions.Select(_ => _.Message));
                Topics = new List<LabelViewModel> { new LabelViewModel { DisplayName = $"0x{((Message)message.SourceMessage).Topics:X}" } };
            }
        }

        /// <summary>
        /// Relative timestamps show only the time of day, such as "14:03:07.250". Absolute ones
        /// also append the culture's short date.
        /// </summary>
        private string DateToString(Timestamp messageTime)
        {
            if (messageTime.AbsoluteTime)
            {
                return messageTime.Time.ToString("HH:mm:ss.fff") + " " + messageTime.Time.ToShortDateString();
            }
            return messageTime.Time.ToString("HH:mm:ss.fff");
        }

        /// <summary>
        /// Apart from DisplayText, these properties raise no change notification, so they are meant
        /// to be set once, during construction.
        /// </summary>
        public string DevicePath { get; set; } 
        public bool IsInvalid { get; set; }
        public string Data { get; set; }
        public string DataSourceName { get; set; }
        public IList<LabelViewModel> Topics { get; private set; }
        public string DeviceType { get; set; }
        public string DateTime { get; set; }
        public string DisplayText
        {
            get => _displayText;
            set
            {
                if (value == _displayText) return;
                _displayText = value;
                NotifyOfPropertyChange(() => DisplayText);
            }
        }
   
        public void CopyToClipboard()
        {
            // Produces one tab-separated line: time, path, source, then text. Device type, data
            // and topics are left out.
            Clipboard.SetText(string.Join("\t", DateTime, DevicePath, DataSourceName, DisplayText), System.Windows.TextDataFormat.UnicodeText);
        }
    }

    public class LabelViewModel : PropertyChangedBase
    {
        public string DisplayName { get; set; }
    }
}

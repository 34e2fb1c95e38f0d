/*
 * Turns a device event message from the Tormeno driver into a flat record. The constructor maps
 * the message class, builds a device label from the address, source direction and device title,
 * and collects one EventMessageTag for each tag whose value is nonzero. EventMessageTag compares
 * by value on its two strings, so equal tags from different messages match in sets and
 * dictionaries. A lazily filled device map is held in a static field shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tormeno.Net.Driver.EVENT;
using Tormeno.Net.FrontEnd;

namespace ElbeBex.UrbNet
{

    public class EventMessageTag
    {
        public EventMessageTag(string groupName, string displayName)
        {
            GroupName = groupName;
            DisplayName = displayName;
        }

        public string GroupName { get; set; }
        public string DisplayName { get; set; }

        /// <summary>
        /// Called only after Equals(object) has ruled out null and other types; compares both
        /// strings ordinally, and two nulls count as equal.
        /// </summary>
        protected bool Equals(EventMessageTag other)
        {
            return string.Equals(GroupName, other.GroupName) && string.Equals(DisplayName, other.DisplayName);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null part hashes as 0; for example a tag with both names null hashes to
                // (0*397)^0 = 0.
                return ((GroupName != null ? GroupName.GetHashCode() : 0)*397) ^
                       (DisplayName != null ? DisplayName.GetHashCode() : 0);
            }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            // The is test also accepts subclasses, so a subclass instance can equal a base
            // instance.
            if (!(obj is EventMessageTag)) return false;
            return Equals((EventMessageTag)obj);
        }
    }

    public class EventMessage
    {
        #region Map
        private static IDeviceMapService _map;

        /// <summary>
        /// Fetched on first access and then kept, so every EventMessage shares one map.
        /// </summary>
        public static IDeviceMapService Map
        {
            get { return _map ?? (_map = UrbNetHelper.GetMap(UrbNetService.Instance)); }
        }
        #endregion

        public EventMessage(iRemoteClientInterface dev, Message message)
        {
            UrbNetHelper.GetMap(UrbNetService.Instance).GetDevice($"{dev.Address}");

            DateTime = DateTime.Now;

            switch (message.msg_class)
            {
                case eMessageClass.Debug:
                    MessageClass = MessageClassEnum.Debug;
                    break;
                case eMessageClass.Trace:
                    MessageClass = MessageClassEnum.Trace;
                    break;
                case eMessageClass.Info:
                    MessageClass = MessageClassEnum.Info;
                    break;
                case eMessageClass.Warning:
                    MessageClass = MessageClassEnum.Warning;
                    break;
                case eMessageClass.Error:
                    MessageClass = MessageClassEnum.Error;
                    break;
                default:
                    // Any class outside the five mapped ones aborts construction, so no
                    // EventMessage exists with an unmapped class.
                    throw new ArgumentOutOfRangeException();
            }

            Text = message.text;
            var devTitle = dev.Interface.Library.getDevice(dev.VID).Title;

            // Example: address 5, direction A and device title Pump give "[5A]Pump".
            Device = $"[{dev.Address}{message.source_direction}]{devTitle}";

            var tags = new List<EventMessageTag>();
            // Tag values and tag type items share indexes, so item i of the type supplies the
            // title for value i. Only nonzero values become tags, so a message with none yields an
            // empty array, not null.
            for (int i = 0; i < message.tags.ItemsCount; i++)
            {
                if ((int)message.tags.getItem(i).Value != 0)
                {
                    tags.Add(new EventMessageTag(devTitle, message.tags.Type.getItem(i).Title));
                }
            }
            Tags = tags.ToArray();
        }

        /// <summary>
        /// Builds a message with a fixed class, device label and text; Tags is left null here,
        /// unlike in the other constructor.
        /// </summary>
        public EventMessage()
        {
            DateTime = DateTime.Now;
            MessageClass = MessageClassEnum.Error;
            Device = $"Устройсво контроля";
            Text = "Text";
        }

        public DateTime DateTime { get; set; }
        public MessageClassEnum MessageClass { get; set; }
        public string Device { get; set; }
        public string Text { get; set; }
        public EventMessageTag[] Tags { get; set; }
    }
}

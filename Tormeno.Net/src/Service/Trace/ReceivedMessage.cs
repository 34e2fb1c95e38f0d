/*
 * Wraps one decoded trace message with its sender path, local receive time and an exception log.
 * Once the message is set, it renders the message's text and finds the subject and object devices
 * in the net's map.
 */
using System;
using Tormeno.Net.Desc;
using Tormeno.Net.Desc.Profile;
using Tormeno.Net.Service.Trace.Entities;
using System.Linq;

namespace Tormeno.Net.Service.Trace
{
    public class ReceivedMessage
    {
        Message msg;

        public ReceivedMessage(CollectorService svc)
        {
            CollectorService = svc;
            // Local time of receipt, not a time carried by the message.
            Timestamp = DateTime.Now;
            ExceptionLog = new ExceptionLog();
        }

        public CollectorService CollectorService { get; private set; }
        public Message Message
        {
            get { return msg; }
            // Setting a message renders its text and resolves both devices at once; a null message
            // leaves Text and the devices as they were.
            set
            {
                msg = value;
                if (msg == null) return;
                Text = renderText(msg);
                resolveSubjectAndObjectDeviceExplicit(CollectorService.Net.Map);
            }
        }
        public NetPath SenderPath { get; set; }

        public DateTime Timestamp { get; private set; }
        public String Text { get; private set; }
        public iRemoteDevice ObjectDevice { get; private set; }
        public iRemoteDevice SubjectDevice { get; private set; }
        public iExceptionLog<Exception> ExceptionLog { get; private set; }

        /// <summary>
        /// Subject first, because the object is looked up relative to the subject device; true only
        /// when both are found.
        /// </summary>
        public bool resolveSubjectAndObjectDeviceExplicit(iNetTopology map)
        {
            if (map == null) return false;
            SubjectDevice = resolveSubject(map);
            ObjectDevice = resolveObject(map);
            return SubjectDevice != null && ObjectDevice != null;
        }

        /// <summary>
        /// Only a global action gives text: its description's Text, or Title when Text is empty,
        /// interpolated with the action's arguments; other actions give null.
        /// </summary>
        private String renderText(Message message)
        {
            string ret = null;
            if(message.Action.ItemType == eActionOption.GlobalAction)
            {
                var act = ((GlobalActionField)message.Action).Action;
                ret = Tormeno.Net.Gears.StringInterpolator.interpolate(string.IsNullOrEmpty(act.Description.Text) ? act.Description.Title : act.Description.Text, act.Args, ExceptionLog);
            }
            return ret;
        }

        /// <summary>
        /// Follows the object's relative path from the subject's virtual path. It then accepts that
        /// device only if its card matches the object's identity and the device found by that
        /// identity sits at the same virtual path.
        /// </summary>
        private iRemoteDevice resolveObject(iNetTopology map)
        {
            if (Message.Object.ItemType == eObjectOption.TraceObject)
            {
                DeviceIdentity sub_device = ((ObjectField)Message.Object).Identity;
                NetPath sub_npath = ((ObjectField)Message.Object).RelativePath;
                if (SubjectDevice != null)
                {
                    iRemoteDevice candidate_device = map.getDevice(SubjectDevice.VirtualPath, sub_npath);
                    if (candidate_device == null) return null;
                    iRemoteDevice candidate_device_node = findDevice(map, sub_device);
                    if (sub_device.isSimilar(candidate_device.Card) && candidate_device_node.VirtualPath.Equals(candidate_device.VirtualPath))
                        return candidate_device;
                }
            }
            return null;
        }

        private iRemoteDevice resolveSubject(iNetTopology map)
        {
            if (Message.Subject.ItemType == eSubjectOption.DeviceIdentity)
            {
                DeviceIdentity identity = ((SubjectField)Message.Subject).Identity;

                return findDevice(map, identity);
            }
            return null;
        }

        /// <summary>
        /// Returns the first device in the map whose card is similar to did, or null.
        /// </summary>
        public iRemoteDevice findDevice(iNetTopology map, DeviceIdentity did)
        {
            return map.AllDevice.FirstOrDefault((dev) => { return did.isSimilar(dev.Card); });
        }

        public override string ToString()
        {
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            // Rendered text is preferred, falling back to the message's own ToString; logged
            // exceptions are appended after a space.
            if(!string.IsNullOrEmpty(Text))
            {
                text.Append(Text);
            }
            else if(Message != null)
            {
                text.Append(Message.ToString());
            }
            
            if(!ExceptionLog.Empty)
            {
                text.Append(' ');
                text.Append(ExceptionLog);
            }
            return text.ToString();
        }
    }
}

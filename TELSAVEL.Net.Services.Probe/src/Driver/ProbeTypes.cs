namespace TELSAVEL.Net.Services.Probe.Driver
{
    using System;
    using Tormeno.Net.Desc;

    /// <summary>
    /// Receiver of what the probe device sends to one profile: notices, messages and the errors
    /// met while reading them. ProbeClient routes them by the profile's handle.
    /// </summary>
    public interface iProbeDriverUser
    {
        void incomingNotice(eProfileNotice note, int arg);
        void incomingMessage(IncomingMessage msg);
        void exception(Exception e);
    }

    /// <summary>
    /// Profile result code of the Probe interface methods (field rc of the replies, uddb/Probe.ifc).
    /// </summary>
    public enum eProfileResultCode
    {
        Ok = 0,
        UnknownProfile = 1,
        WrongPassword = 2,
        ProfileLimitExceded = 3,
        UnsuportedAction = 4,
        AlreadyRunning = 5
    }

    /// <summary>
    /// Profile flags word (u16 flags of the Probe interface). Bit 0: the profile is started on the
    /// device; bit 1: a new message replaces an older one not yet sent.
    /// </summary>
    public struct ProfileFlags
    {
        public const ushort cReady = 0x0001;
        public const ushort cReplaceOldMessage = 0x0002;

        public ProfileFlags(ushort value)
        {
            Value = value;
        }

        public ushort Value { get; set; }

        public bool isReady()
        {
            return (Value & cReady) != 0;
        }

        public void setReplaceOldMessage(bool on)
        {
            Value = (ushort)(on ? (Value | cReplaceOldMessage) : (Value & ~cReplaceOldMessage));
        }

        public override string ToString()
        {
            return "0x" + Value.ToString("X4");
        }
    }

    /// <summary>
    /// Subscription settings sent by start1Profile (struct ProfileConfig of the Probe interface).
    /// </summary>
    public class ProfileConfig
    {
        public eAirPolicy policy = eAirPolicy.GreenLevel;
        public uint topics;
        public ProfileFlags flags;
        public ePriority priority = ePriority.Normal;

        public void save(Instance inst)
        {
            inst.getItem("policy").Value = (int)policy;
            inst.getItem("topics").Value = (long)topics;
            inst.getItem("flags").Value = (int)flags.Value;
            inst.getItem("priority").Value = (int)priority;
        }
    }

    /// <summary>
    /// Reply of getProfileStatus (struct ProfileStatus of the Probe interface, without its rc).
    /// </summary>
    public class ProfileStatusResult
    {
        public ProfileStatusResult(Instance inst)
        {
            Flags = new ProfileFlags((ushort)ProbeClient.asLong(inst.getItem("flags")));
            Priority = (ePriority)ProbeClient.asLong(inst.getItem("priority"));
            Policy = (eAirPolicy)ProbeClient.asLong(inst.getItem("policy"));
            Topics = (uint)ProbeClient.asLong(inst.getItem("topics"));
            MessagesSent = (uint)ProbeClient.asLong(inst.getItem("messages_sent"));
            MessagesDropped = (uint)ProbeClient.asLong(inst.getItem("messages_dropped"));
            QueueLength = (int)ProbeClient.asLong(inst.getItem("queue_length"));
        }

        public ProfileFlags Flags { get; private set; }
        public ePriority Priority { get; private set; }
        public eAirPolicy Policy { get; private set; }
        public uint Topics { get; private set; }
        public uint MessagesSent { get; private set; }
        public uint MessagesDropped { get; private set; }
        public int QueueLength { get; private set; }
    }

    /// <summary>
    /// Probe service status, the reply of getCaps (struct ServiceStatus of the Probe interface).
    /// </summary>
    public class ServiceStatus
    {
        public int vid;
        public int version;
        public int profiles_limit;
        public int profiles_count;

        public ServiceStatus(Instance inst)
        {
            vid = (int)ProbeClient.asLong(inst.getItem("vid"));
            version = (int)ProbeClient.asLong(inst.getItem("version"));
            profiles_limit = (int)ProbeClient.asLong(inst.getItem("profiles_limit"));
            profiles_count = (int)ProbeClient.asLong(inst.getItem("profiles_count"));
        }
    }
}

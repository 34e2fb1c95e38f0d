/*
 * Defines the payloads a trace message can carry and how they are packed. Each field class fills
 * one union slot keyed by an option enum and reads or writes its own bytes on a SerialStream;
 * classes with no payload write nothing. MessageOption packs the variant each slot holds, a
 * timestamp flag and MID into one uint. Message holds the five slots, builds them from a receiver
 * context's factories and turns them back into a MessageOption.
 */
using Tormeno.Net.Desc.Profile;
using Tormeno.Net.Libs;
using System;
using System.Text;
using Tormeno.Net.Gears;
using Tormeno.Net.Desc;

namespace Tormeno.Net.Service.Trace.Entities
{
    /// <summary>
    /// Placeholder value for a slot with no payload; it reads and writes no bytes.
    /// </summary>
    public class EmptyField<T> : iUnionValue<T>
    {
        private static EmptyField<T> instance;

        /// <summary>
        /// Created on first use with default(T) as its ItemType and shared afterwards.
        /// </summary>
        public static EmptyField<T> Instance
        {
            get
            {
                if (instance == null) instance = new EmptyField<T>(default(T));
                return instance;
            }
        }

        /// <summary>
        /// Instances made directly carry the given type, unlike the shared one.
        /// </summary>
        public EmptyField(T type)
        {
            ItemType = type;
        }
        public T ItemType { get; private set; }

        /// <summary>
        /// Both methods do nothing, so this field takes no room in a stream.
        /// </summary>
        public void load(T type, SerialStream st)
        {}

        public void save(SerialStream st) 
        {}

        public override string ToString() { return "?"; }
    }

    /// <summary>
    /// Subject slot that names a device by its identity.
    /// </summary>
    public class SubjectField : iUnionValue<eSubjectOption>
    {
        /// <summary>
        /// A null identity is replaced by a new one, so load always has an object to fill.
        /// </summary>
        public SubjectField(DeviceIdentity did=null)
        {
            Identity = did ?? new DeviceIdentity();
        }

        public DeviceIdentity Identity { get; }
        public eSubjectOption ItemType { get { return eSubjectOption.DeviceIdentity; } }

        public void load(eSubjectOption type, SerialStream st)
        {
            Identity.load(st);
        }

        public void save(SerialStream st)
        {
            Identity.save(st);
        }

        public override string ToString() { return Identity.ToString(); }
    }

    public class StringNamespaceField : iUnionValue<eNamespaceOption>
    {
        StringInstance string_instance;

        /// <summary>
        /// The default constructor runs first so the string instance exists before Namespace is
        /// set.
        /// </summary>
        public StringNamespaceField(string value):this() { Namespace = value; }

        public StringNamespaceField()
        {
            string_instance = (StringInstance)Types.String.instantiate();
        }

        public string Namespace
        {
            get { return string_instance.StringValue; }
            // Null becomes the empty string and anything past 16 characters is cut, so
            // "abcdefghijklmnopqrst" is stored as "abcdefghijklmnop".
            set { if (value == null) value = String.Empty; if (value.Length > 16) value = value.Substring(0, 16); string_instance.StringValue = value; }
        }

        public eNamespaceOption ItemType { get { return eNamespaceOption.String; } }

        public void load(eNamespaceOption type, SerialStream st)
        {
            string_instance.load(st);
        }

        public void save(SerialStream st)
        {
            string_instance.save(st);
        }

        public override string ToString() { return Namespace; }
    }

    public class GlobalActionField : iUnionValue<eActionOption>
    {
        /// <summary>
        /// This constructor leaves Action null until load fills it.
        /// </summary>
        public GlobalActionField(GlobalActionLibrary lib)
        {
            Library = lib;
        }

        /// <summary>
        /// The library is taken from the action's description so that load has one to read with.
        /// </summary>
        public GlobalActionField(iGlobalAction act)
        {
            Library = act.Description.Service.Library;
            Action = act;
        }

        public GlobalActionField(GlobalActionDescription act)
        {
            Library = act.Service.Library;
            Action = act.instantiate();
        }

        public GlobalActionLibrary Library { get; }
        public iGlobalAction Action { get; set; }
        public eActionOption ItemType { get { return eActionOption.GlobalAction; } }

        /// <summary>
        /// Replaces Action with whatever the library reads from the stream.
        /// </summary>
        public void load(eActionOption type, SerialStream st)
        {
            Action = Library.load(st);
        }

        public void save(SerialStream st)
        {
            // A null action writes no bytes.
            if (Action == null) return;
            Action.save(st);
        }

        public override string ToString() { return Action?.ToString() ?? "unknown"; }
    }

    public class SystemUserField : iUnionValue<eUserStatus>
    {
        public SystemUserField() { }
        public eUserStatus ItemType { get { return eUserStatus.System; } }

        public void load(eUserStatus type, SerialStream st)
        {
        }

        public void save(SerialStream st)
        {
        }

        public override string ToString() { return "System"; }
    }

    public class AnonUserField : iUnionValue<eUserStatus>
    {
        public AnonUserField() { }
        public eUserStatus ItemType { get { return eUserStatus.Anonimous; } }

        public void load(eUserStatus type, SerialStream st)
        {
        }

        public void save(SerialStream st)
        {
        }

        public override string ToString() { return "Anon"; }
    }

    public class LocalUserField : iUnionValue<eUserStatus>
    {
        StringInstance string_instance;

        public LocalUserField()
        {
            string_instance = (StringInstance)Types.String.instantiate();
        }

        public LocalUserField(string login) : this() { Login = login; }

        public string Login
        {
            get { return string_instance.StringValue; }
            // Values longer than 16 characters are cut to their first 16.
            set { if (value.Length > 16) value = value.Substring(0, 16); string_instance.StringValue = value; }
        }
        public eUserStatus ItemType { get { return eUserStatus.LocalUser; } }

        public void load(eUserStatus type, SerialStream st)
        {
            string_instance.load(st);
        }

        public void save(SerialStream st)
        {
            string_instance.save(st);
        }

        public override string ToString() { return string.Format("login:{0}", Login); }
    }

    public class DomainUserField : iUnionValue<eUserStatus>
    {
        public DomainUserField() { }
        public eUserStatus ItemType { get { return eUserStatus.DomainUser; } }

        public void load(eUserStatus type, SerialStream st)
        {
        }

        public void save(SerialStream st)
        {
        }
    }

    /// <summary>
    /// Names a device by identity plus a path that ReceivedMessage follows from the subject device.
    /// </summary>
    public class ObjectField : iUnionValue<eObjectOption>
    {
        public ObjectField()
        {
            Identity = new DeviceIdentity();
            RelativePath = new NetPath();
        }

        public ObjectField(DeviceIdentity did, NetPath path)
        {
            Identity = did;
            RelativePath = path ?? new NetPath();
        }

        public DeviceIdentity Identity { get; private set; }
        public NetPath RelativePath { get; private set; }
        public eObjectOption ItemType { get { return eObjectOption.TraceObject; } }

        /// <summary>
        /// Reads the identity, then the path as one ulong, in the same order save writes them.
        /// </summary>
        public void load(eObjectOption type, SerialStream st)
        {
            Identity.load(st);
            RelativePath.Raw = st.pop_ulong();
        }

        public void save(SerialStream st)
        {
            Identity.save(st);
            st.push_ulong(RelativePath.Raw);
        }

        public override string ToString() { return string.Format("{0} path:{1}", Identity, RelativePath); }
    }

    /// <summary>
    /// Packed layout, from bit 0 upward: MID in 10 bits, the timestamp flag in 1, then the Subject,
    /// Namespace, User, Action and Object options in 3 bits each, 26 bits in all.
    /// </summary>
    public class MessageOption
    {
        public MessageOption() { }
        public MessageOption(uint v) { load(v); }

        /// <summary>
        /// Each push shifts earlier fields left, so the first one pushed, ObjectOption, ends
        /// highest. MID 5 with the flag set and a SubjectOption of 1 packs as 5 + 1024 + 2048 =
        /// 3077.
        /// </summary>
        public uint save()
        {
            uint v = 0;
            push(ref v, (int)ObjectOption, 3);
            push(ref v, (int)ActionOption, 3);
            push(ref v, (int)UserOption, 3);
            push(ref v, (int)NamespaceOption, 3);
            push(ref v, (int)SubjectOption, 3);
            push(ref v, Timestamp ? 1 : 0, 1);
            push(ref v, MID, 10);
            return v;
        }

        /// <summary>
        /// Pops in reverse of save's push order, taking the low bits first.
        /// </summary>
        public void load(uint v)
        {
            MID = pop(ref v, 10);
            Timestamp = pop(ref v, 1) != 0;
            SubjectOption = (eSubjectOption)pop(ref v, 3);
            NamespaceOption = (eNamespaceOption)pop(ref v, 3);
            UserOption = (eUserStatus)pop(ref v, 3);
            ActionOption = (eActionOption)pop(ref v, 3);
            ObjectOption = (eObjectOption)pop(ref v, 3);
        }
        public int MID { get; set; }
        public bool Timestamp { get; set; }
        public eSubjectOption SubjectOption { get; set; }
        public eNamespaceOption NamespaceOption { get; set; }
        public eUserStatus UserOption { get; set; }
        public eActionOption ActionOption { get; set; }
        public eObjectOption ObjectOption { get; set; }

        static int pop(ref uint v, int len)
        {
            // Masks the low len bits, then shifts them out for the next field.
            int ret = (int)(v & ((1 << len) - 1));
            v = v >> len;
            return ret;
        }

        static void push(ref uint acc, int v, int len)
        {
            acc = acc << len;
            // Values wider than len bits lose their high bits, so a MID of 1025 is stored as 1.
            acc = acc | ((uint)v & ((1u << len) - 1u));
        }
    }

    public class Message
    {
        public Message() { }

        /// <summary>
        /// Each slot is made by the context's factory for the variant op names.
        /// </summary>
        public Message(MessageOption op, iReceiverContext enc)
        {
            if (op.Timestamp) Timestamp = 0;
            Subject = enc.Subject.make(op.SubjectOption);
            Namespace = enc.Namespace.make(op.NamespaceOption);
            User = enc.User.make(op.UserOption);
            Action = enc.Action.make(op.ActionOption);
            Object = enc.Object.make(op.ObjectOption);
        }

        /// <summary>
        /// Timestamp holds a raw uint; only whether it is non-zero reaches the option flag.
        /// </summary>
        public int MID { get; set; }
        public uint Timestamp { get; set; }
        public iUnionValue<eSubjectOption> Subject { get; set; }
        public iUnionValue<eNamespaceOption> Namespace { get; set; }
        public iUnionValue<eUserStatus> User { get; set; }
        public iUnionValue<eActionOption> Action { get; set; }
        public iUnionValue<eObjectOption> Object { get; set; }

        public MessageOption makeOption()
        {
            MessageOption op = new MessageOption() { MID=MID, Timestamp=Timestamp!=0 };
            // An empty slot maps to option 0.
            op.SubjectOption = Subject?.ItemType ?? 0;
            op.NamespaceOption = Namespace?.ItemType ?? 0;
            op.UserOption = User?.ItemType ?? 0;
            op.ActionOption = Action?.ItemType ?? 0;
            op.ObjectOption = Object?.ItemType ?? 0;

            return op;
        }

        public override string ToString()
        {
            StringBuilder recode = new StringBuilder();
            // Only set slots appear, each wrapped in braces after its name.
            if (Subject != null) recode.Append("subject:{").Append(Subject.ToString()).Append('}');
            if (Namespace != null) recode.Append(" namespace:{").Append(Namespace.ToString()).Append('}');
            if (User != null) recode.Append(" user:{").Append(User.ToString()).Append('}');
            if (Action != null) recode.Append(" action:{").Append(Action.ToString()).Append('}');
            if (Object != null) recode.Append(" object:{").Append(Object.ToString()).Append('}');
            return recode.ToString();
        }
    }
}

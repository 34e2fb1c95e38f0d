/*
 * Tracks the decoded state of a single diagnostic cause and renders its value as text. update
 * takes the state, the disabled flag and the value bytes that Map passes on from the decoder; it
 * sets Updated on any change and raises onChanged. Map collects the updated causes and clears
 * Updated on its tick. updateDeviceLinkStatus forces a cause to Unknown when its device goes
 * offline. The acc extension folds two states into the more severe one.
 */
using System;
using System.Text;

using Tormeno.Net.Service.Diag;
using Tormeno.Net.Desc;
using Tormeno.Net.Libs;

namespace Tormeno.Net.Service.Diag
{
    public static class CauseStateExtension
    {
        /// <summary>
        /// Ranks Alarm highest, then Unknown, then Warning, then Ok, and returns the higher of the
        /// two. For example, Warning acc Unknown gives Unknown, and Ok acc Ok gives Ok.
        /// </summary>
        public static eCauseState acc(this eCauseState s, eCauseState o)
        {
            if (s == eCauseState.Alarm || o == eCauseState.Alarm)
                return eCauseState.Alarm;
            if (s == eCauseState.Unknown || o == eCauseState.Unknown)
                return eCauseState.Unknown;
            if (s == eCauseState.Warning || o == eCauseState.Warning)
                return eCauseState.Warning;
            return eCauseState.Ok;
        }
    }

    public class CauseInstance : iCauseInstance, iDiagState
    {
        public CauseInstance(ChannelInstance ch, Model.Cause type)
        {
            Channel = ch;
            Type = type;
            
            State = eCauseState.Unknown;
            Disabled = false;
            Online = false;
            // Causes without an argument type share VoidInstance.Instance, which renderValue
            // reports as no value (null).
            Value = type.ArgType == null ? VoidInstance.Instance : type.ArgType.instantiate();
        }

        public ChannelInstance Channel { get; private set; }
        public Model.Cause Type { get; private set; }
        public eCauseState State { get; private set; }
        public bool Disabled { get; private set; }
        public Instance Value { get; }
        public bool Online { get; private set; }
        /// <summary>
        /// Set on any change and not cleared by this class; Map resets it after reporting the cause
        /// in tick.
        /// </summary>
        public bool Updated { get; set; }

        public event Action<iCauseInstance> onChanged;

        public bool filter(UInt16 include_attr, UInt16 exclude_attr)
        {
            // Maps the state to a bit, Ok 1, Warning 2, Alarm 4, Unknown 8 (as Server.Cause.Attr),
            // and adds 16 when disabled; exclusion is checked before inclusion, so any shared bit
            // with exclude_attr rejects the cause.
            int state_attr = 0;
            switch (State)
            {
                case eCauseState.Ok: state_attr = 1; break;
                case eCauseState.Warning: state_attr = 2; break;
                case eCauseState.Alarm: state_attr = 4; break;
                case eCauseState.Unknown: state_attr = 8; break;
                // A state outside the four known values throws instead of silently matching no
                // mask.
                default: throw new ArgumentOutOfRangeException();
            }
            if (Disabled)
                state_attr |= 16;
            if ((state_attr & exclude_attr) != 0)
                return false;
            if ((state_attr & include_attr) == 0)
                return false;
            return true;
        }

        /// <summary>
        /// Holds the failure from the last value decode; renderValue shows its message instead of
        /// the value until a later update decodes without error.
        /// </summary>
        private Exception value_load_exception = null;

        /// <summary>
        /// Updated is set here but never cleared here, so changes from several updates before the
        /// next tick accumulate. If decoding the value throws, the exception is recorded, and the
        /// flag check and onChanged still run.
        /// </summary>
        public bool update(eCauseState state, bool disabled, SerialStream data, int data_length)
        {
            if (Disabled != disabled) Updated = true;
            if (State != state) Updated = true;
            this.Disabled = disabled;
            this.State = state;
            var value_begin_pos = data.ReadPosition;
            try
            {
                if (Value.update(data)) Updated = true;
                value_load_exception = null;
            }
            catch(Exception e)
            {
                value_load_exception = e;
                //если в потоке firmware данные описываются с ошибкой, 
                //то попытка корректной интерпретации их превращается в невозможность продолжения работы алгоритма
                //придётся сначала устранить ошибки в описании и затем двигаться дальше
            }
            if (Updated && onChanged != null) onChanged(this);
            // Measured from the read position before decoding. For example, with data_length 6 and
            // a value that reads 4 bytes, the result is false, telling the caller the stream did
            // not advance by the declared length.
            return data_length == data.ReadPosition - value_begin_pos;
        }

        /// <summary>
        /// МЕТОД импульсной блокировки устарелости состояния, должен вызываться исключительно из DiagEndPoint ИЛИ другим писателем
        /// этот метод не перерассчитывает кэширование связности канала
        /// </summary>
        public void updateDeviceLinkStatus(bool online)
        {
            // Only the switch to offline resets state and raises onChanged; coming back online
            // just sets Online.
            if (Online == online) return;
            this.Online = online;
            if (!Online)
            {
                this.State = eCauseState.Unknown;
                this.Disabled = false;
                this.Updated = true;
                if (onChanged != null) onChanged(this);
            }
        }

        /// <summary>
        /// Returns null for a missing or void value. For bitfields, a one-bit field without an enum
        /// appears by name only when set, and any other field appears as "name: title". Items are
        /// joined with "; ", so a set one-bit field A and a four-bit field B holding 3 give "A; B:
        /// 3". When line_receptor is given, it receives each rendered line as a name and an
        /// optional second part.
        /// </summary>
        public string renderValue(Action<string, string> line_receptor = null)
        {
            if (this.Value == null)
                return null;
            if (this.Value.Class.MetaType == eMetaType.Void)
                return null;
            if (value_load_exception != null)
            {
                if (line_receptor != null)
                    line_receptor(value_load_exception.Message, null);
                return value_load_exception.Message;
            }
            if (this.Value.Class.MetaType == eMetaType.Bitfield)
            {
                StringBuilder sb = new StringBuilder();
                foreach (var e in ((BitfieldInstance)this.Value).Items)
                {
                    var fld_type = e.Key;
                    long value = e.Value;
                    var name = fld_type.Title ?? fld_type.Name;
                    var enum_item = fld_type.AssocEnum?.getElementByValue(value);
                    var title = enum_item != null ? (enum_item.Title ?? enum_item.Name) : value.ToString();
                    if (fld_type.BitSize == 1 && enum_item == null)
                    {
                        if (value != 0)
                        {
                            sb.Append(name).Append("; ");
                            if (line_receptor != null) line_receptor(name, null);
                        }
                    }
                    else
                    {
                        sb.Append(name).Append(": ").Append(title).Append("; ");
                        if (line_receptor != null) line_receptor(name, title);
                    }
                }
                // Drops the trailing "; " left after the last item; a bitfield with no shown items
                // gives an empty string.
                if (sb.Length > 2)
                    sb.Length -= 2;
                return sb.ToString();
            }
            if (this.Value.Class.MetaType == eMetaType.Enum)
            {
                var title = ((EnumInstance)this.Value).EnumItem.Title;
                if (line_receptor != null) line_receptor(title, null);
                return title;
            }
            {
                var str = this.Value.ToString();
                if (line_receptor != null) line_receptor(str, null);
                return str;
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Type.Name).Append('{');
            sb.Append("state:").Append(State.ToString()).Append(", ");
            // Calls renderValue without a receptor, so a decode failure shows its message inside
            // value:{}.
            sb.Append("value:{").Append(renderValue() ?? string.Empty).Append("}, ");
            sb.Append("disabled:").Append(Disabled ? "true" : "false").Append('}');
            return sb.ToString();
        }
    }
}

/*
 * Mirrors a status record held in a Desc.Instance as typed C# fields. update reads each stored int
 * into an enum or bool, and save writes the fields back as ints. The nested KitStatus and
 * Enviroment classes handle their own sub-records, and the outer update and save call them for
 * kit1, kit2 and env.
 */
using System;
using Tormeno;

namespace Tormeno.Net.Driver.RCU
{
    public class ComplexStatus
    {
        /// <summary>
        /// Members match the raw codes that update casts from the stored int.
        /// </summary>
        public enum eComplexState
        {
            Off = 0x00,
            On = 0x01,
            On1Action = 0x02,
            On2Action = 0x03,
            OffAction = 0x04
        };

        public enum eMode
        {
            RemoteControl = 0x00,
            Service = 0x01,
            LocalControl = 0x02,
            Debug = 0x03
        }

        /// <summary>
        /// The values are distinct bits, so several ratings can be combined in one int:
        /// Warning|Alarm is stored as 10.
        /// </summary>
        [Flags]
        public enum eRating
        {
            None = 0,
            Ok = 1,
            Warning = 2,
            Fail = 4,
            Alarm = 8
        }

        public enum eKitState
        {
            Off = 0x00,
            Active = 0x01,
            Reserve = 0x02
        }

        /// <summary>
        /// Bits combine in the same way: ACFail|BatteryLow is stored as 6.
        /// </summary>
        [Flags]
        public enum SupplyState
        {
            Valid = 1,
            ACFail = 2,
            BatteryLow = 4,
            DCLow = 8,
            s24V =  16
        }

        [Flags]
        public enum EnviromentStatus
        {
            ACFail1 = 1,
            ACFail2 = 2,
            SmokeSensor = 4,
            MovementSensor = 8,
            LightBarrierFailed = 16,
            LightBarrierEnable = 32
        }

        public class KitStatus
        {
            public eKitState            state;
            public eRating              rating;

            /// <summary>
            /// Always returns true; nothing in the stored value is checked before the cast.
            /// </summary>
            public bool update(Desc.Instance v)
            {
                state = (eKitState)(int)v.Value.state.Value;
                rating = (eRating)(int)v.Value.rating.Value;
                return true;
            }
            public void save(Desc.Instance v)
            {
                v.Value.state.Value = (int)state;
                v.Value.rating.Value = (int)rating;
            }
        }

        public class Enviroment
        {
            public bool                         valid;
            public EnviromentStatus             status;
            public System.SByte                 temperature;

            /// <summary>
            /// Any nonzero stored value reads as true, so 2 becomes true, and save later writes 1.
            /// </summary>
            public bool update(Desc.Instance v)
            {
                valid = (int)v.Value.valid.Value != 0 ? true : false;
                status = (EnviromentStatus)(int)v.Value.status.Value;
                temperature = v.Value.temperature.Value;
                return true;
            }
            public void save(Desc.Instance v)
            {
                v.Value.valid.Value = valid ? 1 : 0;
                v.Value.status.Value = (int)status;
                v.Value.temperature = temperature;
            }
        }

        public eRating           rating;
        public eComplexState     state;
        public eMode             mode;
        /// <summary>
        /// These are created once here and reused, so update and save can pass work to them without
        /// null checks.
        /// </summary>
        public KitStatus         kit1 = new KitStatus();
        public KitStatus         kit2 = new KitStatus();
        public bool              RC;
        public SupplyState       supply1;
        public SupplyState       supply2;
        public Enviroment        env = new Enviroment();

        public ComplexStatus()
        {
        }

        /// <summary>
        /// A null instance returns false and leaves every field unchanged. Otherwise all fields,
        /// including the nested kit and env objects, are overwritten in place.
        /// </summary>
        public bool update(Desc.Instance status)
        {
            if (status == null)
                return false;
            rating = (eRating)(int)status.Value.rating.Value;
            state = (eComplexState)(int)status.Value.state.Value;
            kit1.update(status.Value.kit1);
            kit2.update(status.Value.kit2);
            mode = (eMode)(int)status.Value.mode.Value;
            // Uses the same rule as Enviroment.valid: zero is false and anything else is true.
            RC = ((int)status.Value.RC.Value)== 0 ? false : true;
            supply1 = (SupplyState)(int)status.Value.supply1.Value;
            supply2 = (SupplyState)(int)status.Value.supply2.Value;
            env.update(status.Value.env);
            return true;
        }

        /// <summary>
        /// Unlike update, this method has no null guard, so inst must be non-null.
        /// </summary>
        public void save(Desc.Instance inst)
        {
            inst.Value.rating.Value = (int)rating;
            inst.Value.state.Value = (int)state;
            kit1.save(inst.Value.kit1);
            kit2.save(inst.Value.kit2);
            inst.Value.mode.Value = (int)mode;
            inst.Value.RC = RC ? 1 : 0;
            inst.Value.supply1.Value = (int)supply1;
            inst.Value.supply2.Value = (int)supply2;

            env.save(inst.Value.env);
        }
    }
}

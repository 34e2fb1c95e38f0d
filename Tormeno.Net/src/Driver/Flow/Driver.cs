/*
 * Declares the flow driver's result, state, priority, message and action codes, along with data
 * records for profile, flow options and status. TranslationCaps and FlowOptionFlags pack several
 * fields into one UInt32 through masking properties, while the classes are plain field holders.
 */
using System;

namespace Tormeno.Net.Driver.Flow
{
    public class Driver
    {
        /// <summary>
        /// Every enum here gives its member values explicitly, so reordering the members keeps the
        /// numbers.
        /// </summary>
        public enum eResultCode : int
        {
            Ok = 0,
            UnknownHandle = 1,
            FlowsLimit = 2,
            AccessDenied = 3,
            NotSupportedAction = 4
        };

        public enum eFlowState : int
        {
            Active = 0,
            Completed = 1,
            Aborted = 2,
            Suspended = 3
        };

        public enum eFlowPriority : int
        {
            Background = 0,
            Normal = 1,
            Realtime = 2
        };

        public enum eMessageType : int
        {
            Payload = 0,
            Completed = 1,
            Aborted = 2,
            Ping = 3,
            Pong = 4,
            Suspended = 5,
            Restored =6
        };

        public enum eAction : int
        {
            Ping = 0,
            Pong = 1,
            Close = 2,
            Suspend = 3,
            Restore = 4,
            Ack = 5
        };

        public struct TranslationCaps
        {
            public UInt32 data;

            /// <summary>
            /// length is the part of data under the mask eBit.Bit16 - 1. Because &amp; binds
            /// tighter than |, the setter evaluates as (data &amp; ~mask) | (value &amp; mask), so
            /// only the length bits change and any bits of value outside the mask are dropped.
            /// </summary>
            public UInt32 length
            {
                get { return data & (eBit.Bit16 - 1); }
                set { data = data & (~(eBit.Bit16 - 1)) | value & (eBit.Bit16 - 1); }
            }

            /// <summary>
            /// live is the single eBit.Bit16 bit, set or cleared without touching the other bits of
            /// data.
            /// </summary>
            public Boolean live
            {
                get { return (data & eBit.Bit16) != 0; }
                set { data = value ? data | eBit.Bit16 : data & (~eBit.Bit16); }
            }

        }

        public struct FlowOptionFlags
        {
            public UInt32 data;

            public UInt32 ack_delay
            {
                get { return data & (eBit.Bit4 - 1); }
                set { data = data & (~(eBit.Bit4 - 1)) | value & (eBit.Bit4 - 1); }
            }

            /// <summary>
            /// Stored with the same mask width but shifted left by 4. Shift binds tighter than
            /// &amp;, so the setter clears only the shifted mask and ORs in the masked value moved
            /// up by 4, leaving bits outside that mask intact.
            /// </summary>
            public UInt32 async_ack_bundle
            {
                get { return (data >> 4) & (eBit.Bit4 - 1); }
                set { data = data & (~((eBit.Bit4 - 1) << 4)) | (value & (eBit.Bit4 - 1)) << 4; }
            }
        }

        public class Profile
        {
            public UInt16 interface_version;
            public UInt16 max_flows;
            public UInt16 flows_count;
            public UInt32 message_sended;
            public UInt32 message_delivered;
            public UInt32 message_dropped;
        };

        public class FlowOption
        {
            public eFlowPriority priority;
            public SByte target;
            public UInt16 traffic_limit;
            public Byte abort_on_subscriber_delay;
            public Byte abort_on_delivery_fault;
            public Byte ping_timeout;
            public FlowOptionFlags flags;
        };

        /// <summary>
        /// Bundles the result code with state, caps, options and message counters in one record.
        /// </summary>
        public class StatusResult
        {
            public eResultCode rc;
            public eFlowState state;
            public TranslationCaps caps;
            public FlowOption option;
            public UInt16 message_remain;
            public UInt32 message_dropped;
            public UInt32 message_sended;
            public UInt32 message_delivered;
        };
    }
}

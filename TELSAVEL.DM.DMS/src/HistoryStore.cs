/*
 * Turns DM trace messages into history records and packs them into a small binary blob and back.
 * HistoryRecord keeps a trace ID, an object handle, a timestamp and an optional trouble or rating
 * argument; TraceExt decides which trace IDs carry which argument and maps troubles to extended
 * IDs. make, push and pop all use the same hasTroubleArg and hasRatingArg tests, so the argument
 * bytes written for a record are exactly the ones read back. HistoryEncoder writes the first
 * timestamp in full and each later one as a difference from the one before, keeping its counters
 * and previous timestamp in static fields that each encode or decoder run resets.
 */
using Tormeno.Net;
using Tormeno.Net.Gears;
using Tormeno.Net.Libs;
using Tormeno.Net.Service.DM;
using System;
using System.Collections.Generic;

namespace TELSAVEL.DM.DMS
{
    public struct HistoryRecord : IEquatable<HistoryRecord>
    {
        /// <summary>
        /// The handle comes from the sender's handle value; Trouble and Rating are filled only for
        /// trace IDs that carry them, so other records keep both null.
        /// </summary>
        public static HistoryRecord make(TraceMessage msg)
        {
            var res = new HistoryRecord(msg.TraceID, msg.Sender.getHandle().Value, msg.Timestamp);
            if (res.TraceID.hasTroubleArg())
            {
                res.Trouble = msg.Trouble.toTroubleIDExt();
            }
            if (res.TraceID.hasRatingArg())
            {
                res.Rating = msg.Rating.Value;
            }
            return res;
        }

        /// <summary>
        /// Both arguments start as null; make or pop sets them afterwards.
        /// </summary>
        public HistoryRecord(eTraceID id, int object_handle, DateTime time)
        {
            TraceID = id;
            ObjectHandle = object_handle;
            Timestamp = time;
            Trouble = default(eTroubleIDExt?);
            Rating = default(DMRating.eDMRating?);
        }

        public eTraceID TraceID { get; }

        public int ObjectHandle { get; }

        public DateTime Timestamp { get; }

        public eTroubleIDExt? Trouble;

        public DMRating.eDMRating? Rating;

        public override string ToString()
        {
            return $"{Timestamp} {new Handle(ObjectHandle)} - {TraceID} {Trouble?.ToString() ?? string.Empty}{Rating?.ToString() ?? string.Empty}";
        }

        /// <summary>
        /// All five fields must match; Equals on the nullable fields treats two nulls as equal.
        /// </summary>
        public bool Equals(HistoryRecord other)
        {
            return Equals(Trouble, other.Trouble)
                   && Equals(Rating, other.Rating)
                   && TraceID == other.TraceID
                   && ObjectHandle == other.ObjectHandle
                   && Timestamp.Equals(other.Timestamp);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            return obj is HistoryRecord && Equals((HistoryRecord)obj);
        }

        /// <summary>
        /// Combines the same five fields as Equals with the multiplier 397; a null Trouble or
        /// Rating contributes 0.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Trouble.GetHashCode();
                hashCode = (hashCode*397) ^ Rating.GetHashCode();
                hashCode = (hashCode*397) ^ (int)TraceID;
                hashCode = (hashCode*397) ^ ObjectHandle;
                hashCode = (hashCode*397) ^ Timestamp.GetHashCode();
                return hashCode;
            }
        }
    }

    public static class TraceExt
    {
        /// <summary>
        /// True when the trace ID carries either a rating or a trouble argument.
        /// </summary>
        public static bool hasArg(this eTraceID tid)
        {
            return tid.hasRatingArg() || tid.hasTroubleArg();
        }

        /// <summary>
        /// These four trace IDs carry one rating byte in an encoded record.
        /// </summary>
        public static bool hasRatingArg(this eTraceID tid)
        {
            return tid == eTraceID.GroupRatingChanged
               || tid == eTraceID.UserCommandOn1
               || tid == eTraceID.UserCommandOff
               || tid == eTraceID.UserCommandOn2
               ;
        }

        /// <summary>
        /// These two trace IDs carry one trouble byte in an encoded record.
        /// </summary>
        public static bool hasTroubleArg(this eTraceID tid)
        {
            return tid == eTraceID.TroubleRise
                || tid == eTraceID.TroubleLeave
                ;
        }

        /// <summary>
        /// Most troubles map one to one; the temperature, supply and complex cases split on
        /// msg.Value into separate extended IDs, and an unlisted trouble throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static eTroubleIDExt toTroubleIDExt(this Trouble msg)
        {
            switch (msg.TroubleID)
            {
                case eTroubleID.None:
                    return eTroubleIDExt.None;
                case eTroubleID.DeviceTypeMissmath:
                    return eTroubleIDExt.DeviceTypeMissmath;
                case eTroubleID.DeviceMissed:
                    return eTroubleIDExt.DeviceMissed;
                case eTroubleID.MissedEnviromentController:
                    return eTroubleIDExt.MissedEnviromentController;
                case eTroubleID.EnvSmokeSensorFail:
                    return eTroubleIDExt.EnvSmokeSensorFail;
                case eTroubleID.EnvMovementSensorFail:
                    return eTroubleIDExt.EnvMovementSensorFail;
                case eTroubleID.EnvAC1Fail:
                    return eTroubleIDExt.EnvAC1Fail;
                case eTroubleID.EnvAC2Fail:
                    return eTroubleIDExt.EnvAC2Fail;
                case eTroubleID.EnvLightBarrierFail:
                    return eTroubleIDExt.EnvLightBarrierFail;
                case eTroubleID.EnvTempSensorFail:
                    // Any value other than Greate is treated as the low-temperature
                    // case.
                    return msg.Value == eTroubleValueDict.Greate
                        ? eTroubleIDExt.EnvTempSensorFail_Great
                        : eTroubleIDExt.EnvTempSensorFail_Less;
                case eTroubleID.SupACFail:
                    // Any value other than Supply1State counts as the second power supply; the same
                    // rule holds for the three cases below.
                    return msg.Value == eTroubleValueDict.Supply1State
                        ? eTroubleIDExt.SupACFail_1
                        : eTroubleIDExt.SupACFail_2;
                case eTroubleID.SupBatteryLow:
                    return msg.Value == eTroubleValueDict.Supply1State
                        ? eTroubleIDExt.SupBatteryLow_1
                        : eTroubleIDExt.SupBatteryLow_2;
                case eTroubleID.SupDCLow:
                    return msg.Value == eTroubleValueDict.Supply1State
                        ? eTroubleIDExt.SupDCLow_1
                        : eTroubleIDExt.SupDCLow_2;
                case eTroubleID.Sup24VFail:
                    return msg.Value == eTroubleValueDict.Supply1State
                        ? eTroubleIDExt.Sup24VFail_1
                        : eTroubleIDExt.Sup24VFail_2;
                case eTroubleID.ComplexNonRemoteMode:
                    // Service and Debug have their own IDs; every other value maps to
                    // ComplexMode_LC.
                    return msg.Value == eTroubleValueDict.Service
                        ? eTroubleIDExt.ComplexMode_Service
                        : msg.Value == eTroubleValueDict.Debug
                            ? eTroubleIDExt.ComplexMode_Debug
                            : eTroubleIDExt.ComplexMode_LC;
                case eTroubleID.ComplexRatingNotOk:
                    // Both Fail and Alarm map to ComplexRating_Alarm.
                    return msg.Value == eTroubleValueDict.Fail
                        ? eTroubleIDExt.ComplexRating_Alarm
                        : msg.Value == eTroubleValueDict.Alarm
                            ? eTroubleIDExt.ComplexRating_Alarm
                            : msg.Value == eTroubleValueDict.Warn
                                ? eTroubleIDExt.ComplexRating_Warn
                                : eTroubleIDExt.ComplexRating_Unknown;
                case eTroubleID.ComplexLinkNotOk:
                    // Only Alarm maps to ComplexLinkAlarm; every other value maps to
                    // ComplexLinkDeg.
                    return msg.Value == eTroubleValueDict.Alarm
                        ? eTroubleIDExt.ComplexLinkAlarm
                        : eTroubleIDExt.ComplexLinkDeg;
                case eTroubleID.ComplexRCFail:
                    return eTroubleIDExt.ComplexRCFail;
                case eTroubleID.GroupRatingNotOk:
                   return eTroubleIDExt.GroupRatingNotOk;
                case eTroubleID.UnexpectedActivityInGroup:
                    return eTroubleIDExt.UnexpectedActivityInGroup;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    public class HistoryEncoder
    {
        /// <summary>
        /// Records stop being added once the stream has reached 203 bytes, 7 below this size.
        /// </summary>
        public const int cMaxBlobSize = 210;

        /// <summary>
        /// Number of records written in the current encode run; zero means the next record writes a
        /// full timestamp.
        /// </summary>
        private static int encoded;
        private static uint prev_timestamp;
        private static int decoded;

        /// <summary>
        /// Clears dst, then writes records in order until one no longer fits; later records are
        /// dropped and the count written is returned. An empty sequence gives 0 and an empty
        /// stream.
        /// </summary>
        public static int encode(SerialStream dst, IEnumerable<HistoryRecord> recs)
        {
            dst.clear();
            encoded = 0;
            foreach (var r in recs)
            {
                if (!push(dst, r))
                    break;
            }
            return encoded;
        }

        private static bool push(SerialStream dst, HistoryRecord rec)
        {
            // The check happens before writing, so a record that starts below 203 is written
            // whole.
            if (dst.Length >= 203)
                return false;

            var ts = UrbClock.native2urbTime(rec.Timestamp);

            // Timestamps are delta coded: times 1000, 1005 and 1012 are written as 1000, then 5,
            // then 7.
            if (encoded == 0)
                dst.push_uint(ts);
            else
                dst.push_uinteger(ts - prev_timestamp);

            prev_timestamp = ts;

            dst.push_byte((byte)rec.TraceID);
            // Only the low eight bits of the handle are written, so a decoded handle lies in 0 to
            // 255.
            dst.push_byte((byte)rec.ObjectHandle);
            if (rec.TraceID.hasTroubleArg())
            {
                dst.push_byte((byte)(rec.Trouble ?? eTroubleIDExt.None));
            }
            if (rec.TraceID.hasRatingArg())
            {
                // A record that should carry an argument but has none gets the default value
                // written, keeping the record's byte layout fixed.
                dst.push_byte((byte)(rec.Rating ?? default(DMRating.eDMRating)));
            }
            encoded++;
            return true;
        }

        /// <summary>
        /// Reads records until the stream is used up; on any exception the error goes to exlist,
        /// when given, and decoding stops, keeping the records already added. Returns the count
        /// decoded.
        /// </summary>
        public static int decoder(SerialStream src, IList<HistoryRecord> dst, iExceptionLog<Exception> exlist)
        {
            decoded = 0;
            prev_timestamp = 0;
            if (src.Empty) return 0;

            HistoryRecord rec;
            bool more = true;
            while (more)
            {
                try
                {
                    more = pop(src, out rec);
                    dst.Add(rec);
                }
                catch (Exception e)
                {
                    exlist?.addException(e);
                    break;
                }
            }

            return decoded;
        }

        private static bool pop(SerialStream st, out HistoryRecord rec)
        {
            uint time;
            if (decoded == 0)
                time = st.pop_uint();
            else
                time = (uint) st.pop_uinteger() + prev_timestamp;
            prev_timestamp = time;

            var tid = (eTraceID) st.pop_byte();
            var oh = st.pop_byte();

            rec = new HistoryRecord(tid, oh, UrbClock.urbTime2Native(time));
            if (tid.hasTroubleArg())
            {
                rec.Trouble = (eTroubleIDExt)st.pop_byte();
            }
            if (tid.hasRatingArg())
            {
                rec.Rating = (DMRating.eDMRating)st.pop_byte();
            }

            // A negative length means the last read ran past the end of the data, so the record is
            // rejected before it is counted or added.
            if (st.Length < 0)
            {
                throw new Exception("Length-error on decoding history-blob");
            }
            decoded += 1;
            // Returns whether bytes remain, which keeps the decoder loop going.
            return st.Length > 0;
        }
    }
}

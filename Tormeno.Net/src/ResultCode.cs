/*
 * Holds one result code from one of four origins (local send, transport, Ouroboros or net) as an
 * integer plus a tag naming its origin. Setters and constructors always fill both fields together.
 * Readers either test the tag and cast the integer back, or hand the code to an iObserver, which
 * receives the overload matching the tag. A fresh instance, or one after reset, holds the net code
 * Unknown.
 */
using System;

namespace Tormeno.Net
{
    public class ResultCode : IEquatable<ResultCode>
    {
        /// <summary>
        /// Raw enum value of whichever code kind the tag names; it only has meaning when read back
        /// through the matching getAs method.
        /// </summary>
        private int data;
        private eType type;

        public enum eType
        {
            Local,
            Transport,
            Ouroboros,
            Net,
        }

        public interface iObserver
        {
            void resultCode(eSendResult code);
            void resultCode(eTransportResultCode code);
            void resultCode(eURBResultCode code);
            void resultCode(eNetResult code);
        }

        /// <summary>
        /// Shared instances: makeOk and makeTimeout return the same object on every call, so a set,
        /// reset or copyFrom on a returned value changes it for every other holder.
        /// </summary>
        private static readonly ResultCode _ok = new ResultCode(eNetResult.Ok);
        private static readonly ResultCode _timeout = new ResultCode(eNetResult.Timeout);

        public static ResultCode makeOk() { return _ok; }
        public static ResultCode makeTimeout() { return _timeout; }

        public ResultCode()
        {
            reset();
        }
        public ResultCode(eSendResult code)
        {
            set(code);
        }
        public ResultCode(eTransportResultCode code)
        {
            set(code);
        }
        public ResultCode(eURBResultCode code)
        {
            set(code);
        }
        public ResultCode(eNetResult code)
        {
            set(code);
        }
        public ResultCode(ResultCode rc)
        {
            copyFrom(rc);
        }

        public void copyFrom(ResultCode o)
        {
            data = o.data;
            type = o.type;
        }
        public void set(eSendResult code)
        {
            data = (int)code;
            type = eType.Local;
        }
        public void set(eTransportResultCode code)
        {
            data = (int)code;
            type = eType.Transport;
        }
        public void set(eURBResultCode code)
        {
            data = (int)code;
            type = eType.Ouroboros;
        }
        public void set(eNetResult code)
        {
            data = (int)code;
            type = eType.Net;
        }

        /// <summary>
        /// Tests only the number, so a zero from any of the four enums counts as Ok whatever the
        /// tag.
        /// </summary>
        public bool Ok { get { return data == 0; } }
        /// <summary>
        /// Unlike Ok, this also needs the Net tag, so a local code with the same number as
        /// eNetResult.Unknown is not Unknown.
        /// </summary>
        public bool Unknown { get { return (type == eType.Net) && (data == (int)eNetResult.Unknown); } }

        public void reset() { set(eNetResult.Unknown); }

        public eType Type { get { return type; } }
        public bool isLocalCode() { return type == eType.Local; }
        public bool isTransportCode() { return type == eType.Transport; }
        public bool isOuroborosCode() { return type == eType.Ouroboros; }
        public bool isNetCode() { return type == eType.Net; }

        public eSendResult getAsLocalCode() { return (eSendResult)data; }
        public eTransportResultCode getAsTransportCode() { return (eTransportResultCode)data; }
        public eURBResultCode getAsOuroborosCode() { return (eURBResultCode)data; }
        public eNetResult getAsNetCode() { return (eNetResult)data; }

        /// <summary>
        /// Calls exactly one observer overload, picked by the tag; a tag outside the four known
        /// kinds calls nothing.
        /// </summary>
        public void IoC(iObserver o)
        {
            switch (type)
            {
                default:
                    return;
                case eType.Local:
                    o.resultCode(getAsLocalCode());
                    break;
                case eType.Transport:
                    o.resultCode(getAsTransportCode());
                    break;
                case eType.Ouroboros:
                    o.resultCode(getAsOuroborosCode());
                    break;
                case eType.Net:
                    o.resultCode(getAsNetCode());
                    break;
            }
        }

        #region Equatable

        /// <summary>
        /// Both number and tag must match, so a transport code 5 differs from a net code 5.
        /// </summary>
        public bool Equals(ResultCode other)
        {
            return (data == other.data) && (type == other.type);
        }
        /// <summary>
        /// The typed overloads likewise need the tag to match first, e.g. a value set from
        /// eNetResult.Timeout equals eNetResult.Timeout but no code of the other three enums.
        /// </summary>
        public bool Equals(eSendResult code)
        {
            return ((int)type == (int)eType.Local) && (getAsLocalCode() == code);
        }
        public bool Equals(eTransportResultCode code)
        {
            return (type == eType.Transport) && (getAsTransportCode() == code);
        }
        public bool Equals(eURBResultCode code)
        {
            return (type == eType.Ouroboros) && (getAsOuroborosCode() == code);
        }
        public bool Equals(eNetResult code)
        {
            return (type == eType.Net) && (getAsNetCode() == code);
        }

        #endregion

        public override string ToString()
        {
            // Local, transport and URB codes use their helper's readable name, net codes use the
            // enum's own name, and an unknown tag gives "Internal fail".
            switch (type)
            {
                case eType.Local:
                    return "SendResult:" + SendResultStuff.HumanFriendlyName(getAsLocalCode());
                case eType.Transport:
                    return "TRN:" + TransportResultCodeStuff.HumanFriendlyName(getAsTransportCode());
                case eType.Ouroboros:
                    return "URB:" + URBResultCodeStuff.HumanFriendlyName(getAsOuroborosCode());
                case eType.Net:
                    return "Net:" + getAsNetCode().ToString();
                default:
                    return "Internal fail";
            }
        }
    }
}

/*
 * Pairs a transport-level ResultCode with a profile-level result code and classifies the pair. Ok
 * needs both sides to succeed, while IsTransportError and IsProfileError each test one side alone.
 * IsFatal picks out the errors after which a request can no longer be sent. The transport side is
 * checked first, so a transport error decides IsFatal even when the profile code is also not Ok.
 */
using Tormeno.Net;

namespace TELSAVEL.Net.Services.Probe.Driver
{
	public class ProbeResultCode
	{ 
        public ProbeResultCode(eNetResult rc, eProfileResultCode prc)
        {
            NetResultCode = new ResultCode(rc);
            ProfileResultCode = prc;
        }

        public ProbeResultCode(ResultCode rc, eProfileResultCode prc)
        {
            NetResultCode = rc;
            ProfileResultCode = prc;
        }

		/// <summary>
		/// A profile-only result: the transport side defaults to eNetResult.Ok, so IsTransportError
		/// is false.
		/// </summary>
		public ProbeResultCode(eProfileResultCode prc)
            : this(eNetResult.Ok, prc)
		{ }

		public ResultCode NetResultCode { get; private set; }

		public eProfileResultCode ProfileResultCode { get; private set; }

		/// <summary>
		/// True only when the profile code matches c and the transport succeeded; a matching code
		/// with a failed transport gives false.
		/// </summary>
		public bool Equal(eProfileResultCode c)
		{
			return ((ProfileResultCode == c) && (NetResultCode.Ok));
		}

		public bool Ok
		{
			get { return ((NetResultCode.Ok)&&(ProfileResultCode == eProfileResultCode.Ok)); }
		}

		public bool IsTransportError
		{
			get { return !NetResultCode.Ok; }
		}

		public bool IsProfileError
		{
			get { return ProfileResultCode != eProfileResultCode.Ok; }
		}

        /// <summary>
        /// Это фатальная ошибка - она возникает тогда, когда
        /// нет возможности продолжать высылать запрос.
        /// </summary>
        public bool IsFatal
        {
            get
            {
                if (IsTransportError)
                {
                    // Only Ouroboros-family codes for a closed channel, an inactive app or a
                    // missing registration count as fatal; any other transport error returns false
                    // here.
                    return  (NetResultCode.isOuroborosCode()) &&
                            ((NetResultCode.Equals(eURBResultCode.ChanalClosed))
                            || (NetResultCode.Equals(eURBResultCode.AppInactive))
                            || (NetResultCode.Equals(eURBResultCode.NotRegistered)));
                }

                return ((ProfileResultCode == eProfileResultCode.ProfileLimitExceded)
                    || (ProfileResultCode == eProfileResultCode.UnknownProfile)
                    || (ProfileResultCode == eProfileResultCode.WrongPassword)
                    || (ProfileResultCode == eProfileResultCode.UnsuportedAction));
            }
        }

		
		public override string ToString()
		{
            // The profile error takes priority in the text, even when the transport also failed.
            if (IsProfileError)
                return ProfileResultCode.ToString();
            else
                return NetResultCode.ToString();
		}
		
	}
}

using Tormeno.Net;
using Tormeno.Net.Gears;
using Tormeno.Net.Log;
using TELSAVEL.Net.Services.Probe.Driver;
using System;

namespace TELSAVEL.Net.Services.Probe
{
    /// <summary>
    /// Исключительная ситуация в runtime для iProfile. 
    /// Как правило, это сигнализация о ошибке при работе профиля 
    /// в течение его жизни: рестарт или пересоздание профиля итп. 
    /// </summary>
    public class ProfileRuntimeException : Exception
    {
        public ProfileRuntimeException(iProfile p, string msg = null, Exception inner = null)
            : base(msg, inner)
        {
            // The profile is kept so onException subscribers can tell which profile failed.
            Profile = p;
        }

        /// <summary>
        /// Профиль, являющийся источником ошибки
        /// </summary>
        public iProfile Profile { get; private set; }
    }

    /// <summary>
    /// Обрыв связи профиля
    /// </summary>
    public class ConnectionLost : ProfileRuntimeException
    {
        public ConnectionLost(iProfile p, eProfileConnectionLostReason r, string msg = null)
            : base(p, msg)
        {
            Reason = r;
        }

        public eProfileConnectionLostReason Reason { get; private set; }

        public override string ToString()
        {
            return "Разрыв связи с удаленным профилем. Profile:" + Profile.ToString() + " Причина:" + Reason.ToString();
        }
    }

    /// <summary>
    /// пришел код не RC.Ok
    /// </summary>
    public class NotOkResultCode : ProfileRuntimeException
    {
        public NotOkResultCode(iProfile p, ProbeResultCode rc, string msg = null)
            : base(p, msg)
        {
            ResultCode = rc;
        }

        public ProbeResultCode ResultCode { get; private set; }

        public override string ToString()
        {
            return "Получен код ошбки. Profile:" + Profile.ToString() + " rc:" + ResultCode.ToString();
        }
    }
}

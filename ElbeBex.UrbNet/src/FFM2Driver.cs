/*
 * Wraps the device driver registered under "FFM2" and exposes its named properties and methods as
 * typed async calls. Init must be awaited first: it fetches the underlying IUrbDriver and binds it
 * to the virtual path. The accessors then check, through InternalCheckInit, that _urb is set. Each
 * Read/Write pair targets one property name string, deserializing to or serializing from a
 * settings class. Channel measurement and commissioning state come from device methods through
 * UrbMethodHelper.CallWithResult.
 */
using System;
using System.Threading.Tasks;

namespace ElbeBex.UrbNet
{
    public class FFM2Driver : IFFM2Driver
    {
        /// <summary>
        /// Null until Init runs; InternalCheckInit and DisposeAsync both branch on it.
        /// </summary>
        private IUrbDriver _urb;
        public async Task Init(string virtualPath)
        {
            // The driver comes from the UrbNetService singleton, then is bound to the path and the
            // "FFM2" device name.
            _urb = UrbNetHelper.GetUrb(UrbNetService.Instance);
            await _urb.Init(virtualPath, "FFM2");
        }

        private void InternalCheckInit()
        {
            // Throws synchronously, before any task is built, so the caller gets the exception at
            // the call rather than from an awaited task.
            if(_urb==null) throw new Exception("Driver FFM not init");
        }

        public Task<FFMChRtt> GetChannelRtt()
        {
            InternalCheckInit();
            // Calls the device method with no argument and converts its result instance to
            // FFMChRtt.
            return UrbMethodHelper.CallWithResult<FFMChRtt>(_urb.Method("ChannelMeasurement"), null);
        }


        public Task<FFMMagPar> ReadMAGConfig()
        {
            InternalCheckInit();
            return _urb.Property("MagPar").Read<FFMMagPar>();
        }

        public Task WriteMAGConfig(FFMMagPar value)
        {
            InternalCheckInit();
            return _urb.Property("MagPar").Write(value);
        }



        public Task<FFMDdmPar> ReadDDMConfig()
        {
            InternalCheckInit();
            return _urb.Property("DDMPar").Read<FFMDdmPar>();
        }

        public Task WriteDDMConfig(FFMDdmPar value)
        {
            InternalCheckInit();
            return _urb.Property("DDMPar").Write(value);
        }

        public Task<FFMSdmPar> ReadSDMConfig()
        {
            InternalCheckInit();
            return _urb.Property("SDMPar").Read<FFMSdmPar>();
        }

        public Task WriteSDMConfig(FFMSdmPar value)
        {
            InternalCheckInit();
            return _urb.Property("SDMPar").Write(value);
        }

        public Task<FFMSettingsFreq> ReadFerqConfig()
        {
            InternalCheckInit();
            return _urb.Property("FreqPar").Read<FFMSettingsFreq>();
        }

        public Task WriteFreqConfig(FFMSettingsFreq value)
        {
            InternalCheckInit();
            return _urb.Property("FreqPar").Write(value);
        }



        public Task<FFMSigConfig> IsSigEnabled()
        {
            InternalCheckInit();
            return _urb.Property("SigPar").Read<FFMSigConfig>();
        }

        public Task SwitchSig(FFMSigConfig value)
        {
            InternalCheckInit();
            return _urb.Property("SigPar").Write(value);
        }






        public async Task<FFMChannelNumberEnum> GetWorkChannel()
        {
            InternalCheckInit();
            // The property holds a wrapper object; only its enum Value is returned, and
            // SetWorkChannel wraps the enum the same way before writing.
            var numWorkChannel = await _urb.Property("numWorkChannel").Read<FFMChannelNumber>();
            return numWorkChannel.Value;
        }

        public Task SetWorkChannel(FFMChannelNumberEnum channelNumber)
        {
            InternalCheckInit();
            var channel = new FFMChannelNumber {Value = channelNumber};
            return _urb.Property("numWorkChannel").Write(channel);
        }

        public Task<int> GetTimeToCheckAlarm()
        {
            InternalCheckInit();
            // Scalar int properties go through ReadSimple/WriteSimple, while the class-typed
            // properties above go through Read/Write.
            return _urb.Property("TimeToCheckAlarm").ReadSimple<int>();
        }

        public Task SetTimeToCheckAlarm(int timeSec)
        {
            InternalCheckInit();
            // The value is written as given, with no range check in this method.
            return _urb.Property("TimeToCheckAlarm").WriteSimple<int>(timeSec);
        }

        public Task<int> GetCalibrPeriod()
        {
            InternalCheckInit();
            return _urb.Property("calibr_period").ReadSimple<int>();
        }

        public Task SetCalibrPeriod(int timeSec)
        {
            InternalCheckInit();
            return _urb.Property("calibr_period").WriteSimple<int>(timeSec);
        }

        public Task StartCommissioning()
        {
            // Calls putIntoOperation with no argument and returns without a result; progress is
            // read separately through lastStartState.
            return _urb.Method("putIntoOperation").Call(null);
        }

        public async Task<FFMCommissioningStateEnum> GetCommissioningState()
        {
            InternalCheckInit();
            // The method's result is deserialized into a wrapper whose Value holds the state enum.
            var state =  await UrbMethodHelper.CallWithResult<FFMCommissioningState>(_urb.Method("lastStartState"), null);
            return state.Value;
        }



        public bool IsDisposed { get; set; }

        public Task DisposeAsync()
        {
            // Without an underlying driver, disposal is a task that only sets IsDisposed;
            // otherwise it is handed to _urb.
            if (_urb == null)
                return Task.Factory.StartNew(() => { IsDisposed = true;});
            return _urb.DisposeAsync();
        }
    }
}

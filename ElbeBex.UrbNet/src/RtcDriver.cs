/*
 * Drives a real-time clock device through one Urb driver that Init sets up with the RTC profile.
 * The clock is read from the clock property and set through the sync method, and the card state is
 * read from the card property. A failed date conversion and a device refusal each become their own
 * RTC exception.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using NLog;

namespace ElbeBex.UrbNet
{
    public class RtcDriver :
        IRtcDriver
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private IUrbDriver _rtc;
        /// <summary>
        /// Must complete before any other member but DisposeAsync is used, because _rtc is only
        /// assigned here.
        /// </summary>
        public async Task Init(string devicePath)
        {
            _rtc = UrbNetHelper.GetUrb(UrbNetService.Instance);
            await _rtc.Init(devicePath, "RTC");
        }

        public async Task<DateTime> ReadDateTime()
        {
            // Only the date field of the clock value is passed to the conversion below.
            var dt = await _rtc.Property("clock").Read();

            try
            {
                return Tormeno.Net.Gears.UrbClock.urbDate2Native((uint)dt.Value.date);
            }
            catch (Exception)
            {
                // Any conversion failure is rethrown as RtcDeviceTimeFormatException, with the raw
                // date value in the message.
                throw new RtcDeviceTimeFormatException(string.Format("В устройстве неправильный формат времени {0}", (uint)dt.Value.date));
            }
        }

        public async Task WriteDateTime(DateTime dateTime)
        {
            uint t = Tormeno.Net.Gears.UrbClock.native2urbTime(dateTime);
            uint d = Tormeno.Net.Gears.UrbClock.native2urbDate(dateTime);

            // The sync method takes time first, then date; a zero result means the device refused.
            var r = await UrbMethodHelper.CallWithArgs(_rtc.Method("sync"), t, d);
            if ((int)r.Value == 0)
                throw new RtcSyncException("Устройство ответило отказом при синхронизации веремни (return false)");
        }

        public Task<RtcCard> ReadRtcCard()
        {
            // Typed read; RtcCard implements IUrbDeserializable to fill itself from the returned
            // instance.
            return _rtc.Property("card").Read<RtcCard>();
        }

        #region Implementation of IAsyncDisposable

        public bool IsDisposed { get; private set; }

        public async Task DisposeAsync()
        {
            _logger.Trace("{0} disposing async", this);
            // Copes with a driver on which Init never ran, and sets IsDisposed in either case.
            if (_rtc != null)
                await _rtc.DisposeAsync();
            IsDisposed = true;
        }

        #endregion
    }
}

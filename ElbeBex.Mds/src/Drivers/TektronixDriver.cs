using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using CommonKit;

namespace ElbeBex.Mds.Drivers
{
    public class TektronixDriver : IDisposable
    {
        //DEFINES
        private const string NewLine = "\n";

        private readonly ITextInterface _visa;

        //CONSTRUCTORS
        public TektronixDriver(CancellationToken cancel)
        {
            _visa = new VisaInterface(cancel);
        }

        //METHODS
        /// <summary>
        /// Get general device data
        /// </summary>
        /// <returns></returns>
        public async Task<DeviceGeneralInfoArgs> GetGeneralDeviceData()
        {
            var ch = await GetCurrentChannel();
            DeviceGeneralInfoArgs result = new DeviceGeneralInfoArgs()
            {
                Channel = ch,
                Coupling = await GetCoupling(ch),
                AcquireMode = await GetAcquireMode(),
                ChannelUnit = await GetChannelUnit(ch),
                ProbeAttenFactor = await GetProbeAttenFactor(ch)
            };
            return result;
        }

        public DeviceInfo DeviceInfo => _visa.DeviceInfo;

        /// <summary>
        /// Поиск доступных устройств
        /// </summary>
        /// <param name="callback"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<DeviceInfo>> GetAvailableDevices(ProgressCallback callback = null)
        {
            // Only devices whose vendor is Tektronix, matched case-insensitively, are returned.
            return (await VisaInterface.GetAvailableDevices(callback))
                .Where(a => a.Vendor.Equals("Tektronix", StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Открытие устройства
        /// </summary>
        /// <param name="device">Устройство для инициализации</param>
        /// <param name="callback"></param>
        public Task Open(DeviceInfo device, ProgressCallback callback = null)
        {
            return _visa.Open(device, callback);
        }

        /// <summary>
        /// Обновление информации о приборе
        /// </summary>
        /// <param name="callback"></param>
        /// <returns></returns>
        public Task Refresh(ProgressCallback callback = null)
        {
            return _visa.Refresh(callback);
        }

        /// <summary>
        /// Закрыть устройство
        /// </summary>
        public void Close()
        {
            _visa.Close();
        }

        #region Channel

        /// <summary>
        /// Настройка связи канала
        /// </summary>
        /// <param name="ch"></param>
        /// <param name="cpl"></param>
        /// <returns></returns>
        public Task SetCoupling(ChannelEnum ch, CouplingEnum cpl)
        {
            switch (cpl)
            {
                case CouplingEnum.Ac:
                    return _visa.Write($"{ch.GetDisplayName()}:COUPling AC");
                case CouplingEnum.Dc:
                    return _visa.Write($"{ch.GetDisplayName()}:COUPling DC");
                case CouplingEnum.Gnd:
                    return _visa.Write($"{ch.GetDisplayName()}:COUPling GND");
                default:
                    throw new ArgumentOutOfRangeException(nameof(cpl), cpl, null);
            }
        }

        /// <summary>
        /// Получить связь канала
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public async Task<CouplingEnum> GetCoupling(ChannelEnum ch)
        {
            string resStr = (await _visa.Query($"{ch.GetDisplayName()}:COUPling?")).Replace(NewLine, "");
            if (resStr.StartsWith($":{ch.GetDisplayName()}:COUPLING ", StringComparison.OrdinalIgnoreCase))
            {
                resStr = resStr.Substring($":{ch.GetDisplayName()}:COUPLING ".Length);
            }

            return ParseCoupling(resStr);
        }

        #endregion

        #region Vertical

        /// <summary>
        /// Устанавливает вертикальное положение текущего канала в делениях и задаёт компенсационное напряжение для устранения смещения постоянной составляющей.
        /// </summary>
        /// <param name="ch"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public Task SetVerticalPosition(ChannelEnum ch, double position)
        {
            // The position is formatted with the invariant culture, like the other setters.
            return _visa.Write($"{ch.GetDisplayName()}:POSition {position.ToString(CultureInfo.InvariantCulture)}");
        }

        /// <summary>
        /// Возвращает вертикальное положение текущего канала в делениях
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public async Task<double> GetVerticalPosition(ChannelEnum ch)
        {
            var resStr = (await _visa.Query($"{ch.GetDisplayName()}:POSition?")).Replace(NewLine, "");
            if (resStr.StartsWith($":{ch.GetDisplayName()}:POSITION ", StringComparison.OrdinalIgnoreCase))
            {
                resStr = resStr.Substring($":{ch.GetDisplayName()}:POSITION ".Length);
            }
            return ParseStrWithExponent(resStr);
        }

        /// <summary>
        /// Устанавливает вертикальное увеличение текущего канала с точностью до трёх значащих цифр.
        /// </summary>
        /// <param name="ch"></param>
        /// <param name="scale"></param>
        /// <returns></returns>
        public async Task SetVerticalScale(ChannelEnum ch, double scale)
        {
            await _visa.Write($"{ch.GetDisplayName()}:SCAle {scale.ToString(CultureInfo.InvariantCulture)}");
        }

        /// <summary>
        /// Возвращает масштаб вертикального отклонения канала
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public async Task<double> GetVerticalScale(ChannelEnum ch)
        {
            var resStr = (await _visa.Query($"{ch.GetDisplayName()}:SCAle?")).Replace(NewLine, "");
            if (resStr.StartsWith($":{ch.GetDisplayName()}:SCALE ", StringComparison.OrdinalIgnoreCase))
            {
                resStr = resStr.Substring($":{ch.GetDisplayName()}:SCALE ".Length);
            }
            return ParseStrWithExponent(resStr);
        }

        #endregion

        #region Horizontal

        /// <summary>
        /// Задаёт расстояние в секундах между горизонтальной точкой и центром циферблата.
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public Task SetHorizontalPosition(double position)
        {
            return _visa.Write($"HORizontal:POSition {position.ToString(CultureInfo.InvariantCulture)}");
        }

        /// <summary>
        /// Возвращает расстояние в секундах между горизонтальной точкой и центром циферблата.
        /// </summary>
        /// <returns></returns>
        public async Task<double> GetHorizontalPosition()
        {
            var resStr = (await _visa.Query("HORizontal:POSition?")).Replace(NewLine, "");
            if (resStr.StartsWith(":HORIZONTAL:POSITION ", StringComparison.OrdinalIgnoreCase))
            {
                resStr = resStr.Substring(":HORIZONTAL:POSITION ".Length);
            }
            return ParseStrWithExponent(resStr);
        }

        /// <summary>
        /// Задаёт горизонтальный масштаб главного циферблата в с/дел.
        /// </summary>
        /// <param name="scale"></param>
        /// <returns></returns>
        public Task SetHorizontalScale(double scale)
        {
            return _visa.Write($"HORizontal:SCAle {scale.ToString(CultureInfo.InvariantCulture)}");
        }

        /// <summary>
        /// Возвращает устанавливаемый в данное время горизонтальный масштаб главного циферблата в с/дел.
        /// </summary>
        /// <returns></returns>
        public async Task<double> GetHorizontalScale()
        {
            var resStr = (await _visa.Query("HORizontal:SCAle?")).Replace(NewLine, "");
            if (resStr.StartsWith(":HORIZONTAL:SCALE ", StringComparison.OrdinalIgnoreCase))
            {
                resStr = resStr.Substring(":HORIZONTAL:SCALE ".Length);
            }
            return ParseStrWithExponent(resStr);
        }

        #endregion

        #region Channel
        /// <summary>
        /// Устанавливает единицы измерения волновых форм переходных процессов и волновых форм с УПОЗ для указанного канала, на вход которого поступает сигнал с выхода пробника
        /// </summary>
        /// <param name="ch"></param>
        /// <param name="unit"></param>
        /// <returns></returns>
        public Task SetChannelUnit(ChannelEnum ch, ChannelUnitEnum unit)
        {
            switch (unit)
            {
                case ChannelUnitEnum.Volts:
                    return _visa.Write($"{ch.GetDisplayName()}:YUNit \"V\"");
                case ChannelUnitEnum.Amps:
                    return _visa.Write($"{ch.GetDisplayName()}:YUNit \"A\"");
                default:
                    throw new ArgumentOutOfRangeException(nameof(unit), unit, null);
            }
        }

        /// <summary>
        /// Возвращает единицы измерения волновых форм переходных процессов и волновых форм с УПОЗ для указанного канала, на вход которого поступает сигнал с выхода пробника
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public async Task<ChannelUnitEnum> GetChannelUnit(ChannelEnum ch)
        {
            var resStr = (await _visa.Query($"{ch.GetDisplayName()}:YUNit?")).Replace(NewLine, "");
            // As in the other getters, the prefix here has a leading colon.
            if (resStr.StartsWith($":{ch.GetDisplayName()}:YUNIT ", StringComparison.OrdinalIgnoreCase))
            {
                resStr = resStr.Substring($":{ch.GetDisplayName()}:YUNIT ".Length);
            }
            // The unit comes back quoted, so the quotes are part of the comparison.
            if (@"""V""".Equals(resStr, StringComparison.OrdinalIgnoreCase))
            {
                return ChannelUnitEnum.Volts;
            }
            if (@"""A""".Equals(resStr, StringComparison.OrdinalIgnoreCase))
            {
                return ChannelUnitEnum.Amps;
            }
            // An unrecognised unit is reported as Volts.
            return ChannelUnitEnum.Volts;
        }

        /// <summary>
        /// Установка пик-пик сигнала
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="isRunning"></param>
        /// <returns></returns>
        public async Task<double> GetPkPk(ChannelEnum channel, bool isRunning = true)
        {
            double scaleValue;
            var pkpk = await GetPkPkInternal(channel, isRunning);
            if (await GetTriggerMode() == TriggerMode.Normal)
            {
                return pkpk;
            }
            // Scale ladder in units per division; values outside it are never set by the
            // auto-range.
            double[] scaleValues = new double[] { 0.01, 0.02, 0.05, 0.1, 0.2, 0.5, 1.0, 2.0, 5.0 };
            scaleValue = await GetVerticalScale(channel);
            // Auto-ranging applies only in Auto trigger mode; in Normal mode the first reading is
            // returned unchanged because changing the scale could stop the trigger from firing. A
            // reading of 8 or more divisions is treated as clipped and the scale is stepped up;
            // below 2 divisions it is stepped down for resolution. Example: at 0.1 V/div a 0.9 V
            // reading is 9 divisions, so 0.2 V/div is tried next, and 0.9 < 1.6 ends the search
            // there.
            if (pkpk >= (8 * scaleValue))
            {
                // Only listed scales above the current one are tried, smallest first, so the first
                // scale that holds the signal under 8 divisions wins. If the current scale is
                // already 5.0 or higher, nothing is tried and the clipped reading is returned.
                foreach (var scale in scaleValues.Where(a => a > scaleValue))
                {
                    await SetVerticalScale(channel, scale);
                    // Gives the instrument a short settle time after the scale change before the
                    // next acquisition and measurement.
                    await Task.Delay(100);
                    pkpk = await GetPkPkInternal(channel, isRunning);
                    if (pkpk < 8 * scale)
                    {
                        return pkpk;
                    }
                }
                // Every larger scale still clipped; the reading at the largest scale is returned.
                return pkpk;
            }
            if (pkpk < (2 * scaleValue))
            {
                // Reverse walks the smaller scales from largest to smallest, so the first step is
                // one notch down. The exit test is the same under-8-divisions check as the upward
                // branch, so it normally stops at the first smaller scale.
                foreach (var scale in scaleValues.Where(a => a < scaleValue).Reverse())
                {
                    await SetVerticalScale(channel, scale);
                    await Task.Delay(100);
                    pkpk = await GetPkPkInternal(channel, isRunning);
                    if (pkpk < 8 * scale)
                    {
                        return pkpk;
                    }
                }
                return pkpk;
            }
            return pkpk;
        }

        #endregion

        # region Trigger

        /// <summary>
        /// Forcing Trigger Event
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ForceTrigger()
        {
            await _visa.Write("TRIGger FORCe");
            return await WaitWhileBusy();
        }

        /// <summary>
        ///  Run acquire, wait until waveform is ready
        /// </summary>
        /// <returns>
        /// true, если acquire был завершён по триггеру (без форсированного срабатывания триггера)
        /// </returns>
        public async Task<bool> RunAndWaitAcqComplete(uint period = 15)
        {
            // The trigger mode is read once up front and decides the whole sequence: Normal stops
            // after one sequence and may need a forced trigger, Auto runs freely and is stopped
            // after the wait.
            var trigger = await GetTriggerMode();
            //устанавливаем остановку после полного завершения acquisition
            if (trigger == TriggerMode.Normal)
            {
                // In Normal mode the scope stops itself after one complete acquisition, so BUSY
                // drops to 0 only once a waveform has been captured.
                await _visa.Write("ACQUIRE:STOPAFTER SEQUENCE");
            }
            //запускаем acquire
            await SetAcquireState(AcquireStateEnum.Run);
            //ждём немного времени для инициализации
            if (trigger == TriggerMode.Auto)
            {
                // In Auto mode BUSY may read 0 right after RUN, so this pause keeps the wait below
                // from ending before acquisition has started.
                await Task.Delay(500);
            }
            //ждём результата acquire
            bool result = await WaitWhileBusy(period);
            //если результата нет, то форсированно запускаем триггер
            if (!result && trigger == TriggerMode.Normal)
            {
                await ForceTrigger();
                return false;
            }
            //если результат есть, то осуществляем остановку acquisition и выходим
            if (trigger == TriggerMode.Auto)
            {
                // Auto mode keeps acquiring, so it is stopped here to freeze the waveform before
                // measurements are read.
                await SetAcquireState(AcquireStateEnum.Stop);
                await WaitWhileBusy(period);
            }
            return true;
        }

        /// <summary>
        /// Задание режима срабатывания триггера
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        public Task SetTriggerMode(TriggerMode mode)
        {
            switch (mode)
            {
                case TriggerMode.Auto:
                    return _visa.Write("TRIGGER:MAIN:MODE AUTO");
                case TriggerMode.Normal:
                    return _visa.Write("TRIGGER:MAIN:MODE NORMAL");
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
            }
        }

        /// <summary>
        /// Возвращает режим срабатывания триггера
        /// </summary>
        /// <returns></returns>
        public async Task<TriggerMode> GetTriggerMode()
        {
            var resStr = (await _visa.Query("TRIGGER:MAIN:MODE?")).Replace(NewLine, "");
            if (resStr.StartsWith(":TRIGGER:MAIN:MODE ", StringComparison.OrdinalIgnoreCase))
            {
                resStr = resStr.Substring(":TRIGGER:MAIN:MODE ".Length);
            }

            if ("AUTO".Equals(resStr, StringComparison.OrdinalIgnoreCase))
            {
                return TriggerMode.Auto;
            }
            if ("NORMAL".Equals(resStr, StringComparison.OrdinalIgnoreCase))
            {
                return TriggerMode.Normal;
            }
            // An unrecognised mode is reported as Auto, the mode that needs no trigger event.
            return TriggerMode.Auto;
        }

        /// <summary>
        /// Установка уровня напряжения для срабатывания триггера
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        public Task SetTriggerLevel(double level)
        {
            return _visa.Write($"TRIGger:MAIn:LEVel {level.ToString(CultureInfo.InvariantCulture)}");
        }

        /// <summary>
        /// Получить уровень напряжения для срабатывания триггера
        /// </summary>
        /// <returns></returns>
        public async Task<double> GetTriggerLevel()
        {
            var resStr = (await _visa.Query("TRIGger:MAIn:LEVel?")).Replace(NewLine, "");
            if (resStr.StartsWith(":TRIGger:MAIn:LEVel ", StringComparison.OrdinalIgnoreCase))
            {
                resStr = resStr.Substring(":TRIGger:MAIn:LEVel ".Length);
            }
            // Unlike the other numeric getters, this throws on text that cannot be parsed instead
            // of returning NaN.
            return double.Parse(resStr, NumberStyles.Any, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Ввод типа триггера
        /// </summary>
        /// <returns></returns>
        public Task SetTriggerType(TriggerType type)
        {
            return _visa.Write($"TRIGger:MAIn:TYPe {type:G}");
        }

        /// <summary>
        /// Возвращает тип триггера
        /// </summary>
        /// <returns></returns>
        public async Task<TriggerType> GetTriggerType()
        {
            var sRes = (await _visa.Query("TRIGger:MAIn:TYPe?")).Replace(NewLine, "");
            if (sRes.StartsWith(":TRIGger:MAIn:TYPe ", StringComparison.OrdinalIgnoreCase))
            {
                sRes = sRes.Substring(":TRIGger:MAIn:TYPe ".Length);
            }

            // An unmatched reply gives the enum's default value, not an error.
            return ((TriggerType[])(Enum.GetValues(typeof(TriggerType))))
                .FirstOrDefault(a => a.ToString("G").Equals(sRes, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Выбор источника сигнала для срабатывания триггера
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public Task SetTriggerSource(ChannelEnum channel, TriggerType type)
        {
            return _visa.Write($"TRIGger:MAIn:{type:G}:SOUrce {channel.GetDisplayName()}");
        }

        /// <summary>
        /// Возвращает источник сигнала для срабатывания триггера
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public async Task<ChannelEnum> GetTriggerSource(TriggerType type)
        {
            var sRes = (await _visa.Query($"TRIGger:MAIn:{type:G}:SOUrce?")).Replace(NewLine, "");
            if (sRes.StartsWith($":TRIGger:MAIn:{type:G}:SOUrce ", StringComparison.OrdinalIgnoreCase))
            {
                sRes = sRes.Substring($":TRIGger:MAIn:{type:G}:SOUrce ".Length);
            }

            // An unmatched source gives ChannelEnum's default value.
            return ((ChannelEnum[]) (Enum.GetValues(typeof(ChannelEnum)))).FirstOrDefault(a => a.GetDisplayName().Equals(sRes, StringComparison.OrdinalIgnoreCase));
        }
        /// <summary>
        /// Установка связи источника запуска открывания (DC или HF Reject - подавление высоких частот)
        /// </summary>
        /// <param name="coupling"></param>
        /// <returns></returns>
        public Task SetTriggerEdgeCoupling(TriggerCoupling coupling)
        {
            return _visa.Write($"TRIGger:MAIn:EDGE:COUPling {coupling:G}");
        }

        /// <summary>
        /// Вывод связи источника запуска открывания (DC или HF Reject - подавление высоких частот)
        /// </summary>
        /// <returns></returns>
        public async Task<TriggerCoupling> GetTriggerEdgeCoupling()
        {
            var sRes = (await _visa.Query("TRIGger:MAIn:EDGE:COUPling?")).Replace(NewLine, "");
            if (sRes.StartsWith(":TRIGger:MAIn:EDGE:COUPling ", StringComparison.OrdinalIgnoreCase))
            {
                sRes = sRes.Substring(":TRIGger:MAIn:EDGE:COUPling ".Length);
            }

            return ((TriggerCoupling[])(Enum.GetValues(typeof(TriggerCoupling))))
                .FirstOrDefault(a => a.ToString("G").Equals(sRes, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Наклон переднего фронта
        /// </summary>
        /// <param name="slope"></param>
        /// <returns></returns>
        public Task SetTriggerEdgeSlope(TriggerSlope slope)
        {
            return _visa.Write($"TRIGger:MAIn:EDGE:SLOpe {slope:G}");
        }

        /// <summary>
        /// Вывод наклона переднего фронта
        /// </summary>
        /// <returns></returns>
        public async Task<TriggerSlope> GetTriggerEdgeSlope()
        {
            var sRes = (await _visa.Query("TRIGger:MAIn:EDGE:SLOpe?")).Replace(NewLine, "");
            if (sRes.StartsWith(":TRIGger:MAIn:EDGE:SLOpe ", StringComparison.OrdinalIgnoreCase))
            {
                sRes = sRes.Substring(":TRIGger:MAIn:EDGE:SLOpe ".Length);
            }

            return ((TriggerSlope[])(Enum.GetValues(typeof(TriggerSlope))))
                .FirstOrDefault(a => a.ToString("G").Equals(sRes, StringComparison.OrdinalIgnoreCase));
        }
        /// <summary>
        /// Полярность для запускающих импульсов
        /// </summary>
        /// <param name="polarity"></param>
        /// <returns></returns>
        public Task SetTriggerPulsePolarity(TriggerPolarity polarity)
        {
            return _visa.Write($"TRIGger:MAIn:PULse:WIDth:POLarity {polarity:G}");
        }

        /// <summary>
        /// Вывод полярности для запускающих импульсов
        /// </summary>
        /// <returns></returns>
        public async Task<TriggerPolarity> GetTriggerPulsePolarity()
        {
            var sRes = (await _visa.Query("TRIGger:MAIn:PULse:WIDth:POLarity?")).Replace(NewLine, "");
            if (sRes.StartsWith(":TRIGger:MAIn:PULse:WIDth:POLarity ", StringComparison.OrdinalIgnoreCase))
            {
                sRes = sRes.Substring(":TRIGger:MAIn:PULse:WIDth:POLarity ".Length);
            }

            return ((TriggerPolarity[])(Enum.GetValues(typeof(TriggerPolarity))))
                .FirstOrDefault(a => a.ToString("G").Equals(sRes, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Установка условий запуска
        /// </summary>
        /// <param name="when"></param>
        /// <returns></returns>
        public Task SetTriggerPulseWhen(TriggerWhen when)
        {
            return _visa.Write($"TRIGger:MAIn:PULse:WIDth:WHEN {when:G}");
        }

        /// <summary>
        /// Вывод условий запуска
        /// </summary>
        /// <returns></returns>
        public async Task<TriggerWhen> GetTriggerPulseWhen()
        {
            var sRes = (await _visa.Query("TRIGger:MAIn:PULse:WIDth:WHEN?")).Replace(NewLine, "");
            if (sRes.StartsWith(":TRIGger:MAIn:PULse:WIDth:WHEN ", StringComparison.OrdinalIgnoreCase))
            {
                sRes = sRes.Substring(":TRIGger:MAIn:PULse:WIDth:WHEN ".Length);
            }

            return ((TriggerWhen[])(Enum.GetValues(typeof(TriggerWhen))))
                .FirstOrDefault(a => a.ToString("G").Equals(sRes, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Установка длительности запуска
        /// </summary>
        /// <param name="width"></param>
        /// <returns></returns>
        public Task SetTriggerPulseWidth(double width)
        {
            return _visa.Write($"TRIGger:MAIn:PULse:WIDth:WIDth {width.ToString(CultureInfo.InvariantCulture)}");
        }

        /// <summary>
        /// Вывод длительности запуска
        /// </summary>
        /// <returns></returns>
        public async Task<double> GetTriggerPulseWidth()
        {
            var resStr = (await _visa.Query("TRIGger:MAIn:PULse:WIDth:WIDth?")).Replace(NewLine, "");
            if (resStr.StartsWith(":TRIGger:MAIn:PULse:WIDth:WIDth ", StringComparison.OrdinalIgnoreCase))
            {
                resStr = resStr.Substring(":TRIGger:MAIn:PULse:WIDth:WIDth ".Length);
            }
            return ParseStrWithExponent(resStr);
        }

        #endregion

        /// <summary>
        /// Настраивает или запрашивает в настройка, коэффициент ослабления (единицы измерения вольт) канала осциллографа.
        /// </summary>
        /// <param name="ch"></param>
        /// <param name="attenFactor"></param>
        /// <returns></returns>
        public Task SetProbeAttenFactor(ChannelEnum ch, uint attenFactor)
        {
            return _visa.Write($"{ch.GetDisplayName()}:PRObe {attenFactor}");
        }

        /// <summary>
        /// Возвращает коэффициент ослабления (единицы измерения вольт) канала осциллографа.
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public async Task<uint> GetProbeAttenFactor(ChannelEnum ch)
        {
            var resStr = (await _visa.Query($"{ch.GetDisplayName()}:PRObe?")).Replace(NewLine, "");
            if (resStr.StartsWith($":{ch.GetDisplayName()}:PROBE ", StringComparison.OrdinalIgnoreCase))
            {
                resStr = resStr.Substring($":{ch.GetDisplayName()}:PROBE ".Length);
            }
            // The probe factor is rounded to a whole number; NaN or a negative value does not give
            // a meaningful uint.
            return (uint)Math.Round(ParseStrWithExponent(resStr));
        }

        /// <summary>
        /// Установка активности канала
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public async Task SetCurrentChannel(ChannelEnum ch)
        {
            // Turns on only the requested channel and every other channel off, so
            // GetCurrentChannel then returns it.
            foreach (var chItem in (ChannelEnum[])(Enum.GetValues(typeof(ChannelEnum))))
            {
                if (chItem == ch)
                {
                    await _visa.Write($"SELECT:{ChannelEnumHelper.GetDisplayName(chItem)} ON");
                }
                else
                {
                    await _visa.Write($"SELECT:{ChannelEnumHelper.GetDisplayName(chItem)} OFF");
                }
            }
        }

        /// <summary>
        /// Установка информации о настройках осциллографа
        /// </summary>
        /// <returns></returns>
        public async Task<DeviceWaveFormDataArgs> GetWaveFormData()
        {
            var triggerMode = await GetTriggerMode();

            //определяем текущий канал и загружаем его данные
            var ch = await GetCurrentChannel();
            await _visa.Write($"DATa:SOUrce {ch.GetDisplayName()}");
            //устанавливаем ascii-кодирование данных
            await _visa.Write("DATA:ENCDG ASCIi");
            // Sends the WAVFrm? query once, then sends it again as a query whose reply is read;
            // the reply to this first write is not read here.
            await _visa.Write("WAVFrm?");
            //запрашиваем информацию о waveform-данных
            var resStr = (await _visa.Query("WAVFrm?")).Replace(NewLine, "");
            if (resStr.StartsWith(":WAVFRM:", StringComparison.OrdinalIgnoreCase))
            {
                resStr = resStr.Substring(":WAVFRM:".Length);
            }
            DeviceWaveFormDataArgs result = new DeviceWaveFormDataArgs();
            // The reply is a semicolon-separated list read by fixed position: 6 WFID, 8 XINCR, 10
            // XZERO, 11 XUNIT, 12 YMULT, 14 YOFF, 15 YUNIT, 16 curve. A reply with a different
            // field order or count breaks the parsing or throws IndexOutOfRangeException.
            var data = resStr.Split(';');

            // The key prefixes at these positions are matched case-sensitively, unlike the other
            // prefixes in this class.
            if (data[6].StartsWith("WFID "))
            {
                data[6] = data[6].Substring("WFID ".Length);
            }
            ParseWfIdString(data[6].Replace(@"""", ""), ref result);

            //получаем XINCR
            if (data[8].StartsWith("XINCR "))
            {
                data[8] = data[8].Substring("XINCR ".Length);
            }
            result.XIncr = ParseStrWithExponent(data[8]);
            //получаем XZERO
            if (data[10].StartsWith("XZERO "))
            {
                data[10] = data[10].Substring("XZERO ".Length);
            }
            result.XStart = ParseStrWithExponent(data[10]);
            //получаем XUNIT
            if (data[11].StartsWith("XUNIT "))
            {
                data[11] = data[11].Substring("XUNIT ".Length);
            }
            result.XUnit = data[11].Replace(@"""", "").ToUpper();
            //получаем YMULT
            if (data[12].StartsWith("YMULT "))
            {
                data[12] = data[12].Substring("YMULT ".Length);
            }
            double yMult = ParseStrWithExponent(data[12]);
            //получаем YOFF
            if (data[14].StartsWith("YOFF "))
            {
                data[14] = data[14].Substring("YOFF ".Length);
            }
            double yOff = ParseStrWithExponent(data[14]);
            //вычисляем YCenter
            result.YCenter = -1*yOff*yMult;
            //получаем YUNIT
            if (data[15].StartsWith("YUNIT "))
            {
                data[15] = data[15].Substring("YUNIT ".Length);
            }
            result.YUnit = data[15].Replace(@"""", "");
            //получаем точки
            if (data[16].StartsWith(":CURVE ", StringComparison.OrdinalIgnoreCase))
            {
                data[16] = data[16].Substring(":CURVE ".Length);
            }
            // Raw ASCII codes converted to physical units as (raw - YOFF) * YMULT. Example: raw 75
            // with YOFF 25 and YMULT 0.004 gives 0.2. double.Parse here uses the current culture,
            // unlike the other parsers.
            result.WaveFormData = data[16].Split(',').Select(a => (double.Parse(a) - yOff) * yMult).ToArray();
            //если режим запуска auto, запускаем acquisition снова
            if (triggerMode == TriggerMode.Auto)
            {
                // Reading the waveform leaves acquisition stopped in Auto mode, so it is restarted
                // to keep the display live.
                await SetAcquireState(AcquireStateEnum.Run);
            }
            return result;

        }

        /// <summary>
        /// Получение активного канала
        /// </summary>
        /// <returns>
        /// Первый активный, если нет активных, то канал 1
        /// </returns>
        public async Task<ChannelEnum> GetCurrentChannel()
        {
            // SELECT? lists channel states in ChannelEnum order, one per enum value; a shorter
            // reply throws IndexOutOfRangeException and a value that is not an integer throws
            // FormatException.
            var resStr = (await _visa.Query("SELECT?")).Replace(NewLine, "");
            if (resStr.StartsWith(":SELECT:", StringComparison.OrdinalIgnoreCase))
            {
                resStr = resStr.Substring(":SELECT:".Length);
            }
            var vals = resStr.Split(';');
            int index = 0;
            foreach (var ch in (ChannelEnum[])Enum.GetValues(typeof(ChannelEnum)))
            {
                if (vals[index].StartsWith(ChannelEnumHelper.GetDisplayName(ch) + " "))
                {
                    vals[index] = vals[index].Substring((ChannelEnumHelper.GetDisplayName(ch) + " ").Length);

                }
                if (int.Parse(vals[index]) == 1)
                {
                    return ch;
                }
                index++;
            }
            // When no channel is on, Ch1 is switched on and reported so the later queries have a
            // source.
            await SetCurrentChannel(ChannelEnum.Ch1);
            return ChannelEnum.Ch1;
        }

        /// <summary>
        /// Восстановление заводских настроек по умолчанию
        /// </summary>
        /// <returns></returns>
        public async Task SetDefaultSettings()
        {
            // The factory reset runs longer than one BUSY poll can cover, so a fixed pause comes
            // first.
            await _visa.Write("FACtory");
            await Task.Delay(1000);
            await WaitWhileBusy();
        }
        /// <summary>
        /// Запуск автонастройки осциллографа на поиск оптимальных параметров регистрации сигнала
        /// </summary>
        /// <returns></returns>
        public async Task AutosetExecute()
        {
            await _visa.Write("AUTOSet EXECute");
            // Autoset takes several seconds, so BUSY is polled only after this pause.
            await Task.Delay(4000);
            await WaitWhileBusy();
        }

        /// <summary>
        /// Задание режима накопления
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        public Task SetAcquireMode(AcquireModeEnum mode)
        {
            switch (mode)
            {
                case AcquireModeEnum.Sample:
                    return _visa.Write("ACQuire:MODe SAMple");
                case AcquireModeEnum.Peakdetect:
                    return _visa.Write("ACQuire:MODe PEAKdetect");
                case AcquireModeEnum.Average:
                    return _visa.Write("ACQuire:MODe AVErage");
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
            }
        }

        /// <summary>
        /// Получить режим накопления
        /// </summary>
        /// <returns></returns>
        public async Task<AcquireModeEnum> GetAcquireMode()
        {
            var resStr = (await _visa.Query("ACQuire:MODe?")).Replace(NewLine, "");
            // The header is removed unconditionally; a reply without it loses characters or throws
            // when it is shorter than the header.
            resStr = resStr.Substring(":ACQUIRE:MODE ".Length);
            if ("SAMPLE".Equals(resStr, StringComparison.OrdinalIgnoreCase))
            {
                return AcquireModeEnum.Sample;
            }
            if ("PEAKDETECT".Equals(resStr, StringComparison.OrdinalIgnoreCase))
            {
                return AcquireModeEnum.Peakdetect;
            }
            if ("AVERAGE".Equals(resStr, StringComparison.OrdinalIgnoreCase))
            {
                return AcquireModeEnum.Average;
            }
            return AcquireModeEnum.Sample;
        }

        /// <summary>
        /// Установка состояния запуска/останова
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public Task SetAcquireState(AcquireStateEnum state)
        {
            switch (state)
            {
                case AcquireStateEnum.Run:
                    return _visa.Write("ACQuire:STATE RUN");
                case AcquireStateEnum.Stop:
                    return _visa.Write("ACQuire:STATE STOP");
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }

        /// <summary>
        /// Получить состояние запуска/останова
        /// </summary>
        /// <returns></returns>
        public async Task<AcquireStateEnum> GetAcquireState()
        {
            var resStr = (await _visa.Query("ACQuire:STATE?")).Replace(NewLine, "");
            if (resStr.StartsWith(":ACQUIRE:STATE "))
            {
                resStr = resStr.Substring(":ACQUIRE:STATE ".Length);
            }
            int val;
            //Значение 0 - стоп, иначе - режим прогона системы
            if (int.TryParse(resStr, out val))
            {
                return val == 0 ? AcquireStateEnum.Stop : AcquireStateEnum.Run;
            }
            // A reply that does not parse is reported as Stop.
            return AcquireStateEnum.Stop;
        }

        /// <summary>
        /// Измерения сигнала
        /// </summary>
        /// <param name="ch"></param>
        /// <param name="types"></param>
        /// <param name="isRunning"></param>
        /// <returns></returns>
        public async Task<IDictionary<MeasType, double>> GetMeasurment(ChannelEnum ch, IEnumerable<MeasType> types = null, bool isRunning = true)
        {
            Dictionary<MeasType, double> result = new Dictionary<MeasType, double>();
            // A null or empty set means every MeasType; duplicate types are measured once.
            types = (types == null || !types.Any()) ? (MeasType[])Enum.GetValues(typeof(MeasType)) : types;
            if (isRunning)
            {
                await RunAndWaitAcqComplete();
            }
            foreach (var type in types)
            {
                double val;
                if (result.TryGetValue(type, out val))
                {
                    continue;
                }
                // Type and source are set before each read of the immediate measurement; this
                // order must not change, or the previous type is read.
                await _visa.Write($"MEASUREMENT:IMMED:TYPE {type:G}");
                await _visa.Write($"MEASUREMENT:IMMED:SOURCE {ch.GetDisplayName()}");
                var resStr = (await _visa.Query("MEASUREMENT:IMMED:VALUE?")).Replace(NewLine, "");
                if (resStr.StartsWith(":MEASUREMENT:IMMED:VALUE ", StringComparison.OrdinalIgnoreCase))
                {
                    resStr = resStr.Substring(":MEASUREMENT:IMMED:VALUE ".Length);
                }
                result.Add(type, ParseStrWithExponent(resStr));
            }

            return result;
        }

        /// <summary>
        /// Установка величиныя мат. ожидания
        /// </summary>
        /// <param name="ch"></param>
        /// <param name="isRuning"></param>
        /// <returns></returns>
        public async Task<double> GetMean(ChannelEnum ch, bool isRuning = true)
        {
            if (isRuning)
            {
                await RunAndWaitAcqComplete();
            }
            await _visa.Write($"MEASUREMENT:IMMED:TYPE {MeasType.MEAN}");
            await _visa.Write($"MEASUREMENT:IMMED:SOURCE {ch.GetDisplayName()}");
            var resStr = (await _visa.Query($"MEASUREMENT:IMMED:VALUE?")).Replace(NewLine, "");
            if (resStr.StartsWith(":MEASUREMENT:IMMED:VALUE ", StringComparison.OrdinalIgnoreCase))
            {
                resStr = resStr.Substring(":MEASUREMENT:IMMED:VALUE ".Length);
            }
            return ParseStrWithExponent(resStr);
        }

        /// <summary>
        /// Установка пик-пик
        /// </summary>
        /// <param name="ch"></param>
        /// <param name="isRuning"></param>
        /// <returns></returns>
        private async Task<double> GetPkPkInternal(ChannelEnum ch, bool isRuning = true)
        {
            if (isRuning)
            {
                await RunAndWaitAcqComplete();
            }
            await _visa.Write($"MEASUREMENT:IMMED:TYPE {MeasType.PK2PK}");
            await _visa.Write($"MEASUREMENT:IMMED:SOURCE {ch.GetDisplayName()}");
            var resStr = (await _visa.Query($"MEASUREMENT:IMMED:VALUE?")).Replace(NewLine, "");
            if (resStr.StartsWith(":MEASUREMENT:IMMED:VALUE ", StringComparison.OrdinalIgnoreCase))
            {
                resStr = resStr.Substring(":MEASUREMENT:IMMED:VALUE ".Length);
            }
            return ParseStrWithExponent(resStr);
        }

        /// <summary>
        /// Установка частоты сигнала
        /// </summary>
        /// <param name="ch"></param>
        /// <param name="isRuning"></param>
        /// <returns></returns>
        public async Task<double> GetFrequency(ChannelEnum ch, bool isRuning = true)
        {
            if (isRuning)
            {
                await RunAndWaitAcqComplete();
            }
            await _visa.Write($"MEASUREMENT:IMMED:TYPE {MeasType.FREQUENCY}");
            await _visa.Write($"MEASUREMENT:IMMED:SOURCE {ch.GetDisplayName()}");
            var resStr = (await _visa.Query($"MEASUREMENT:IMMED:VALUE?")).Replace(NewLine, "");
            if (resStr.StartsWith(":MEASUREMENT:IMMED:VALUE ", StringComparison.OrdinalIgnoreCase))
            {
                resStr = resStr.Substring(":MEASUREMENT:IMMED:VALUE ".Length);
            }
            return ParseStrWithExponent(resStr);
        }

        /// <summary>
        /// Установка параметра DutyCyc
        /// </summary>
        /// <param name="ch"></param>
        /// <param name="isRuning"></param>
        /// <returns></returns>
        public async Task<double> GetDutyCyc(ChannelEnum ch, bool isRuning = true)
        {
            if (isRuning)
            {
                await RunAndWaitAcqComplete();
            }
            await _visa.Write($"MEASUREMENT:IMMED:TYPE {MeasType.PDUty}");
            await _visa.Write($"MEASUREMENT:IMMED:SOURCE {ch.GetDisplayName()}");
            var resStr = (await _visa.Query($"MEASUREMENT:IMMED:VALUE?")).Replace(NewLine, "");
            if (resStr.StartsWith(":MEASUREMENT:IMMED:VALUE ", StringComparison.OrdinalIgnoreCase))
            {
                resStr = resStr.Substring(":MEASUREMENT:IMMED:VALUE ".Length);
            }
            return ParseStrWithExponent(resStr);
        }

        public bool IsDisposed { get; set; }

        #region Private Member

        /// <summary>
        /// Polls BUSY? once a second until it reads 0 or the wall-clock time runs out; returns true
        /// only for a 0 reading. Cancellation is rethrown; other query errors are swallowed and
        /// polling repeats after a one-second pause. With the default 15 s there are at
        /// most about 15 polls when the link is healthy.
        /// </summary>
        private async Task<bool> WaitWhileBusy(uint maxWaitingTime = 15)
        {
            // Uses local DateTime.Now, so a clock change during the wait makes the deadline longer
            // or shorter.
            DateTime endTime = DateTime.Now + TimeSpan.FromSeconds(maxWaitingTime);

            while (DateTime.Now <= endTime)
            {
                try
                {
                    string resStr = (await _visa.Query("BUSY?")).Replace(NewLine, "");

                    if (resStr.StartsWith(":BUSY "))
                    {
                        resStr = resStr.Substring(":BUSY ".Length);
                    }

                    int value;

                    if (int.TryParse(resStr, out value) && value == 0)
                    {
                        return true;
                    }

                    await Task.Delay(1000);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception)
                {
                    await Task.Delay(1000);
                }
            }

            return false;
        }

        /// <summary>
        /// Parses through decimal with InvariantCulture so exponent forms such as 2.0E-3 give the
        /// same result whatever the UI culture. Text that does not parse gives NaN, never an
        /// exception; a value beyond decimal range, such as the scope's large out-of-range marker,
        /// also gives NaN.
        /// </summary>
        private static double ParseStrWithExponent(string value)
        {
            decimal result;
            if (decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
            {
                return (double)result;
            }

            return double.NaN;
        }

        /// <summary>
        /// WFID is a comma list: channel, coupling, vertical scale, horizontal scale; only the
        /// first word of each part is used. Channel falls back to Ch1 when the name is not
        /// recognised.
        /// </summary>
        private static void ParseWfIdString(string value, ref DeviceWaveFormDataArgs wf)
        {
            var vals = value.Split(',').Select(a => a.Trim()).ToArray();
            //получаем канал
            wf.Channel = ChannelEnum.Ch1;
            foreach (var ch in (ChannelEnum[])Enum.GetValues(typeof(ChannelEnum)))
            {
                if (ch.GetDisplayName().Equals(vals[0], StringComparison.OrdinalIgnoreCase))
                {
                    wf.Channel = ch;
                }
            }
            //получаем связь
            wf.Coupling = ParseCoupling(vals[1].Split(' ').First());
            //получаем вертикальный масштаб
            wf.VertScale = ParseStrWithExponent(vals[2].Split(' ').First());
            //получаем горизонтальный масштаб
            wf.HorScale = ParseStrWithExponent(vals[3].Split(' ').First());

        }

        private static CouplingEnum ParseCoupling(string value)
        {
            if ("AC".Equals(value, StringComparison.OrdinalIgnoreCase))
            {
                return CouplingEnum.Ac;
            }
            if ("DC".Equals(value, StringComparison.OrdinalIgnoreCase))
            {
                return CouplingEnum.Dc;
            }
            if ("GND".Equals(value, StringComparison.OrdinalIgnoreCase))
            {
                return CouplingEnum.Gnd;
            }
            // An unrecognised coupling is reported as AC.
            return CouplingEnum.Ac;
        }

        #endregion

        public void Dispose()
        {
            _visa?.Dispose();
        }
    }
}

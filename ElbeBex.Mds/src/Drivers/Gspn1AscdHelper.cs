/*
 * Extension methods drive an IGspn1 signal generator. Each one reports a progress text and sends
 * one or more commands. It then reads the generator's beacon type, modulation and RF-output flag
 * into a GeneratorPack and hands that to the publisher callback. The power setters take a level in
 * microvolts, convert it with uVTodB and add a per-mode offset before calling SetPower.
 * SetDefaults first switches the beacon type and then loads a fixed preset for that type. Both
 * callbacks are optional: a null one is replaced by a no-op delegate, so callers may pass only
 * what they need.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using CommonKit;
using Net.Services;
using Net.Services.Gspn1.Cuba;
using ElbeBex.Mds.Wizard;

namespace ElbeBex.Mds.Drivers
{
    public static class Gspn1AscdHelper
    {
        /// <summary>
        /// No-op fallback for a missing progress callback, so every method can call progress
        /// without a null check.
        /// </summary>
        private static ProgressCallback DefaultProgress = (_, __) => { };

        /// <summary>
        /// No-op fallback for a missing publisher, so the read-back after each command is still
        /// performed but its result is discarded.
        /// </summary>
        private static Action<GeneratorPack> DefaultGenPublisher = _ => { };

        /// <summary>
        /// Awaits the modulation and then the configuration in turn. The RF flag is true only when
        /// TurnPower equals On; any other value reads as off.
        /// </summary>
        private static async Task<GeneratorPack> GetGeneratorPack(this IGspn1 gen)
        {
           var type = gen.BeaconType;
           var mod = await gen.GetModulation();
           var rf = (await gen.GetConfig()).TurnPower == ETurnOnOffEnum.On;

           return new GeneratorPack(type, mod, rf);
        }

        public static async Task RfOn(this IGspn1 gen, 
            ProgressCallback progress = null,
            Action<GeneratorPack> genPublisher = null)
        {
            genPublisher = genPublisher ?? DefaultGenPublisher;
            progress = progress ?? DefaultProgress;

            // The message is reported before PowerOn, so it appears even if PowerOn throws. In
            // that case the exception propagates and nothing is published.
            progress("Генератор. ВЧ-выход: включен");
            await gen.PowerOn();
            genPublisher(await gen.GetGeneratorPack());
        }

        public static async Task RfOff(this IGspn1 gen,
            ProgressCallback progress = null,
            Action<GeneratorPack> genPublisher = null)
        {
            genPublisher = genPublisher ?? DefaultGenPublisher;
            progress = progress ?? DefaultProgress;

            // Any exception from PowerOff or the read-back is caught and dropped, so the caller
            // never sees a failure and the message in finally is reported every time. The
            // publisher is skipped when either call throws.
            try
            {
                await gen.PowerOff();
                genPublisher(await gen.GetGeneratorPack());
            }
            catch (Exception)
            {
            }
            finally
            {
                progress("Генератор. ВЧ-выход: отключен");
            }
        }

        public static async Task SetVorPower(this IGspn1 gen, double uV,
            ProgressCallback progress = null,
            Action<GeneratorPack> genPublisher = null)
        {
            genPublisher = genPublisher ?? DefaultGenPublisher;
            progress = progress ?? DefaultProgress;

            // The offset is added only to the level sent to SetPower, while the progress text
            // shows uVTodB(uV) without it. For uV = 0.5, uVTodB gives about -113.01, so about
            // -103.81 is sent while -113.01 is shown.
            var dBm = 9.2 + uVTodB(uV);
            progress($"Генератор. Уровень на входе БРП: {uV.ToString("F2", CultureInfo.InvariantCulture)} мкВ "
                     + $"({Math.Round(uVTodB(uV), 2).ToString("F2", CultureInfo.InvariantCulture)} дБм)");
            await gen.SetPower(dBm);
            genPublisher(await gen.GetGeneratorPack());
        }

        public static async Task SetMarkerPower(this IGspn1 gen, double uV,
            ProgressCallback progress = null,
            Action<GeneratorPack> genPublisher = null)
        {
            genPublisher = genPublisher ?? DefaultGenPublisher;
            progress = progress ?? DefaultProgress;

            // Same conversion as SetVorPower but with offset 6.114: for 0.5 µV, about -106.90 is
            // sent.
            var dBm = 6.114 + uVTodB(uV);
            progress($"Генератор. Уровень на входе БРП: {uV.ToString("F2", CultureInfo.InvariantCulture)} мкВ "
                     + $"({Math.Round(uVTodB(uV), 2).ToString("F2", CultureInfo.InvariantCulture)} дБм)");
            await gen.SetPower(dBm);
            genPublisher(await gen.GetGeneratorPack());
        }

        public static async Task SetLocPower(this IGspn1 gen, double uV,
            ProgressCallback progress = null,
            Action<GeneratorPack> genPublisher = null)
        {
            genPublisher = genPublisher ?? DefaultGenPublisher;
            progress = progress ?? DefaultProgress;

            // Offset 9.18: for 0.5 µV, about -103.83 is sent.
            var dBm = 9.18 + uVTodB(uV);
            progress($"Генератор. Уровень на входе БРП: {uV.ToString("F2", CultureInfo.InvariantCulture)} мкВ "
                     + $"({Math.Round(uVTodB(uV), 2).ToString("F2", CultureInfo.InvariantCulture)} дБм)");
            await gen.SetPower(dBm);
            genPublisher(await gen.GetGeneratorPack());
        }

        public static async Task SetGpPower(this IGspn1 gen, double uV,
            ProgressCallback progress = null,
            Action<GeneratorPack> genPublisher = null)
        {
            genPublisher = genPublisher ?? DefaultGenPublisher;
            progress = progress ?? DefaultProgress;

            // Offset 6.44: for 0.5 µV, about -106.57 is sent.
            var dBm = 6.44 + uVTodB(uV);
            progress($"Генератор. Уровень на входе БРП: {uV.ToString("F2", CultureInfo.InvariantCulture)} мкВ  "
                     + $"({Math.Round(uVTodB(uV), 2).ToString("F2", CultureInfo.InvariantCulture)} дБм)");
            await gen.SetPower(dBm);
            genPublisher(await gen.GetGeneratorPack());
        }

        public static async Task SetFrequency(this IGspn1 gen, double freq,
            ProgressCallback progress = null,
            Action<GeneratorPack> genPublisher = null)
        {
            genPublisher = genPublisher ?? DefaultGenPublisher;
            progress = progress ?? DefaultProgress;

            progress($"Генератор. Частота: {freq.ToString("F2", CultureInfo.InvariantCulture)} МГц");
            // freq is in MHz. Multiplying by 1e6 and rounding to a whole number gives Hz, e.g.
            // 108.1 becomes 108100000. Math.Round without a mode rounds exact halves to even.
            await gen.SetFreq((long) Math.Round(freq * 1.0e6, 0));

            genPublisher(await gen.GetGeneratorPack());
        }

        public static async Task SetDefaults(this IGspn1 gen, CurrDevTypeEnum type,
            ProgressCallback progress = null,
            Action<GeneratorPack> genPublisher = null)
        {
            genPublisher = genPublisher ?? DefaultGenPublisher;
            progress = progress ?? DefaultProgress;

            // RF output is switched off only when a beacon type is already set. This inner RfOff
            // gets the progress callback but not genPublisher, so that intermediate state is not
            // published.
            if (gen.BeaconType != CurrDevTypeEnum.None)
            {
                await gen.RfOff(progress);
            }
            await gen.SetBeaconType(type);
            // Fixed 500 ms pause between the type change and the first read or write of the new
            // mode.
            await Task.Delay(500);

            // Each preset case ends with goto case None, so all supported types share the 1000 ms
            // wait and the single final publish. Any other value throws
            // ArgumentOutOfRangeException, but only after RfOff and SetBeaconType have already
            // run.
            switch (type)
            {
                case CurrDevTypeEnum.Loc:
                    progress("Генератор. Loc: настройка по умолчанию");
                    // The current Loc mode is read and edited in place. Fields not assigned here
                    // keep the values just read from the generator before the object is handed to
                    // SetLocMode through copyFrom.
                    var loc = await gen.GetLocMode();
                    loc.Baseparam.Freq = 108100000L;
                    // Every preset level is uVTodB(0.5), about -113.01, with no per-mode offset
                    // added, unlike the Set*Power methods.
                    loc.Baseparam.Power = uVTodB(0.5);
                    loc.Sdm = 40.0;
                    loc.Ddm = 0.0;
                    loc.Cam90 = 20.0;
                    loc.Cam150 = 20.0;
                    loc.Fop = 30.0;
                    loc.Phase = 0.0;
                    loc.Direction = EDirectionEnum.Backward;
                    loc.Id.ID = ETurnOnOffEnum.Off;
                    loc.Id.Mode = EModeEnum.Autonomous;
                    loc.Id.Fid = 1020.0;
                    loc.Id.CamID = 30.0;
                    await gen.SetLocMode(pack =>
                    {
                        pack.GetInstance().copyFrom(loc.GetInstance());
                    });
                    // The same Loc settings are written twice with a 100 ms pause between the
                    // writes. Glide does the same, while VOR writes once.
                    await Task.Delay(100);
                    await gen.SetLocMode(pack =>
                    {
                        pack.GetInstance().copyFrom(loc.GetInstance());
                    });
                    goto case CurrDevTypeEnum.None;
                case CurrDevTypeEnum.Glide:
                    progress("Генератор. Glide: настройка по умолчанию");
                    var glide = await gen.GetGlideMode();
                    glide.Baseparam.Freq = 334700000L;
                    glide.Baseparam.Power = uVTodB(0.5);
                    glide.Sdm = 80.0;
                    glide.Ddm = 0.0;
                    glide.Cam90 = 40.0;
                    glide.Cam150 = 40.0;
                    glide.Fop = 30.0;
                    glide.Phase = 0.0;
                    glide.Direction = EDirectionEnum.Backward;
                    await gen.SetGlideMode(pack =>
                    {
                        pack.GetInstance().copyFrom(glide.GetInstance());
                    });
                    await Task.Delay(100);
                    await gen.SetGlideMode(pack =>
                    {
                        pack.GetInstance().copyFrom(glide.GetInstance());
                    });
                    goto case CurrDevTypeEnum.None;
                case CurrDevTypeEnum.Vor:
                    progress("Генератор. VOR: настройка по умолчанию");
                    var vor = await gen.GetVorMode();
                    vor.Baseparam.Power = uVTodB(0.5);
                    vor.Baseparam.Freq = 108000000L;
                    vor.F30 = 30.0;
                    vor.Cam30 = 30.0;
                    vor.CamFM = 30.0;
                    vor.FFM = 9960.0;
                    vor.DevFM = 480.0;
                    vor.Azimuth = 000.0;
                    vor.Direction = EDirectionEnum.Backward;
                    vor.Id.ID = ETurnOnOffEnum.Off;
                    vor.Id.Mode = EModeEnum.Autonomous;
                    vor.Id.ParamID = EParamIDEnum.TRF;
                    vor.Id.Fid = 1020.0;
                    vor.Id.CamID = 30.0;
                    await gen.SetVorMode(pack =>
                    {
                        pack.GetInstance().copyFrom(vor.GetInstance());
                    });
                    goto case CurrDevTypeEnum.None;
                case CurrDevTypeEnum.Marker:
                    progress("Генератор. Marker: настройка по умолчанию");
                    // Marker reads no mode object: its preset is sent as four separate commands,
                    // in this order.
                    await gen.SetPower(uVTodB(0.5));
                    await gen.SetFreq(75000000L);
                    await gen.SetCam(95.0);
                    await gen.SetModeMarker(EModeMarkerEnum.Internal);
                    goto case CurrDevTypeEnum.None;
                // None loads no preset. It waits 1000 ms, reads the generator back and publishes,
                // and it also serves as the shared tail of every other case.
                case CurrDevTypeEnum.None:
                    await Task.Delay(1000);
                    var generatorPack = await gen.GetGeneratorPack();
                    genPublisher(generatorPack);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }


        /// <summary>
        /// Computes 10·log10(20·(uV/1e6)²). For 0.5 µV: (5e-7)² = 2.5e-13, times 20 is 5e-12, log10
        /// gives about -11.301, and the result is about -113.01. Zero yields negative infinity, and
        /// a negative input gives the same result as its absolute value because it is squared.
        /// </summary>
        private static double uVTodB(double uV) => 10 * Math.Log10(20.0 * Math.Pow(uV / 1e6, 2));
    }
}

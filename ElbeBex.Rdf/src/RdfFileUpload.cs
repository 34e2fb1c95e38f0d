/*
 * RdfFileUpload checks that text lines fit a length limit and sends them to a device one at a time
 * through named remote methods on an IUrbDriver. After each line it polls until the device reports
 * the line processed, and at the end it asks whether the whole upload was accepted. RdfDriverProxy
 * connects to a device, reads its interface version and creates a version-specific IRdfDriver.
 * Every later member forwards to that driver, so Connect must finish successfully before any other
 * member is used.
 */
using System;
using Semver;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Tormeno.Net;
using Tormeno.Net.Desc;
using Newtonsoft.Json;
using NLog;
using ElbeBex.Core.Common;
using ElbeBex.UrbNet;

namespace ElbeBex.Rdf
{
    public class RdfFileUpload : IRdfFileUpload
    {
        

        private readonly IUrbDriver _driver;

        /// <summary>
        /// Lines longer than this many characters fail VerifyData; a line of exactly 200 characters
        /// passes.
        /// </summary>
        private const int MaxLineLength = 200;

        /// <summary>
        /// Limit on how long UploadData polls the device for one line before giving up.
        /// </summary>
        private readonly TimeSpan _maxWaitLineWriteTimeout = TimeSpan.FromSeconds(10);

        public RdfFileUpload(IUrbDriver driver)
        {
            _driver = driver;
        }

        public void VerifyData(IEnumerable<string> input)
        {
            int idx = 0;
            foreach (var v in input)
            {
                // The index is zero-based, so an error in the first line is reported as line №0.
                VerifyString(v, idx++);
            }
        }

        private void VerifyString(string data, int index)
        {
            if (data.Length > MaxLineLength)
            {
                throw new FormatException(
                    $"Ошибка в строке №{index}: длина строки [{data.Length}] больше допустимого значения [{MaxLineLength}]");
            }
        }



        public async Task UploadData(string[] input, Action<FileUploadProgress> callback)
        {
            // A null callback becomes a no-op, so the progress calls below need no null checks.
            callback = callback ?? (_ => {});

            try
            {
                callback(new FileUploadProgress(0, input.Length, "Начало записи данных"));

                int index = 0;
                foreach (var line in input)
                {
                    // Progress is reported before the write, so the first argument counts lines
                    // already sent, not including this one.
                    callback(new FileUploadProgress(index, input.Length, $"Запись данных {index} из {input.Length}"));
                    var res = await _driver.Method("Correction_uploadFile").CallWithArgs(index, line);

                    // The device result is cast to int, and 0 means the line was refused. A result
                    // that is not an int throws InvalidCastException, which the general catch
                    // below wraps as a network error.
                    if ((int)res.Value == 0)
                    {
                        throw new FileUploadException($"При записи строки №{index} возникла ошибка");
                    }

                    // The timeout is measured from when the write call has returned, not from when
                    // the upload started.
                    DateTime time = DateTime.Now;
                    // With 1-second pauses and a 10-second limit, the loop throws on the first
                    // check where more than 10 seconds have passed, which is after about 10–11
                    // polls.
                    while ((int) (await _driver.Method("Correction_isProcessingLineFinished").Call()).Value == 0)
                    {
                        // The pause runs on a pool thread and is awaited, so the calling thread is
                        // not blocked while waiting.
                        await Task.Factory.StartNew(() => Thread.Sleep(1000));
                        if (DateTime.Now - time > _maxWaitLineWriteTimeout)
                        {
                            throw new FileUploadException($"Слишком долгое ожидание устройства при записи строки №{index}");
                        }
                    }

                    index++;
                }

                // This runs only after every line has been written and confirmed as processed.
                var result = await _driver.Method("Correction_isUploadCorrect").Call();
                callback(new FileUploadProgress(input.Length, input.Length, "Завершение записи"));

                if ((int) result.Value == 0)
                {
                    throw new FileUploadException("Ошибка при завершении записи данных. Устройство отклонило данные.");
                }
            }
            catch (FileUploadException e)
            {
                // Rethrowing here keeps upload errors from being re-wrapped by the next catch.
                // That catch turns any other failure, including driver exceptions, into a
                // FileUploadException with the original as inner exception.
                throw;
            }
            catch (Exception e)
            {
                throw new FileUploadException("Сетевая ошибка при записи данных", e);
            }
        }

        public Task ResetData()
        {
            return _driver.Method("Correction_reset").Call();
        }

        public string VirtualPath => _driver.VirtualPath;

        /// <summary>
        /// The driver passed to the constructor is not disposed here.
        /// </summary>
        public void Dispose()
        {
            
        }
    }


    public class RdfDriverProxy : IRdfDriver
    {
        /// <summary>
        /// This stays null until Connect assigns it, so every forwarding member throws
        /// NullReferenceException before a successful Connect.
        /// </summary>
        private IRdfDriver _proxy;

        private const string UrbInterfaceNamev3 = "RDF734v3";
        private const string UrbInterfaceNamev4 = "RDF734v4";

        public bool IsDisposed => _proxy.IsDisposed;
        public Task DisposeAsync() => _proxy.DisposeAsync();
        public DeviceInfo DeviceInfo { get; private set; }

        public async Task Connect(string devicePath)
        {
            var rdf = UrbNetHelper.GetUrb(UrbNetService.Instance);
            var info = await UrbNetHelper.GetMap(UrbNetService.Instance).GetDevice(devicePath);
            DeviceInfo = info;

            // The v4 name is used whenever the device does not list v3, even if it lists neither.
            var interfaceName = info.ImplementIfc.Contains(UrbInterfaceNamev3)
                ? UrbInterfaceNamev3
                : UrbInterfaceNamev4;

            await rdf.Init(devicePath, interfaceName);
            var version = await GetVersion(rdf);
            // A major version of 0 matches none of the three ranges, leaves the proxy null and
            // leads to the exception below. The v1/v2 driver is created without the initialised
            // rdf object.
            if (version.Major >= 1 && version.Major <= 2)
            {
                _proxy = new RdfDriverV1V2();
            }

            if (version.Major >= 3 && version.Major <= 4)
            {
                _proxy = new RdfDriverV3V4(rdf, version);
            }

            if (version.Major >= 5)
            {
                _proxy = new RdfDriverV5(rdf, version);
            }

            if (_proxy == null)
            {
                throw new Exception("Драйвер RDF для устройства не найден");
            }

            // The chosen driver then runs its own connection with the same device path.
            await _proxy.Connect(devicePath);
        }

        private async Task<SemVersion> GetVersion(IUrbDriver rdf)
        {
            try
            {
                // The enum name is turned into a version string; for example "Version_4_1_0"
                // becomes "4.1.0".
                var pInterfaceVersion = await rdf.Property("pInterfaceVersion").Read();
                return SemVersion.Parse(((EnumInstance) pInterfaceVersion).EnumName
                    .Replace("Version_", "")
                    .Replace("_", "."));
            }
            catch (ArgumentOutOfRangeException e)
            {
                //РДФ v5
                return new SemVersion(5, 0, 0);
            }
            catch (FailException e)
            {
                if (e.ResultCode.isOuroborosCode() &&
                    e.ResultCode.getAsOuroborosCode() == eURBResultCode.Ouroboros_InvalidMethodCall)
                {
                    //РДФ v1 и v2 не имеют свойства pInterfaceVersion
                    //соответственно при вызове его должна возвращаться ошибка 3 ("eURBResultCode.Ouroboros_InvalidMethodCall")
                    return new SemVersion(1, 0, 0);
                }

                if (e.ResultCode.isOuroborosCode() &&
                    e.ResultCode.getAsOuroborosCode() == eURBResultCode.Ouroboros_NotImplemented)
                {
                    //В РДФ v5 происходит переход на ойроборос 1.5
                    //которые переопределил Ouroboros_NotImplemented
                    return new SemVersion(5, 0, 0);
                }

                // Any other failure code propagates out of Connect unchanged.
                throw;
            }
        }

        /// <summary>
        /// All members from here on forward directly to the driver chosen in Connect.
        /// </summary>
        public RdfState CurrentState => _proxy.CurrentState;
        public IObservable<RdfState> OnStateChanged => _proxy.OnStateChanged;
        public RdfTarget[] CurrentTargets => _proxy.CurrentTargets;
        public IObservable<RdfTargetAction> OnTargetAction => _proxy.OnTargetAction;
        public RdfTargetFrame[] GetFrames()
        {
            return _proxy.GetFrames();
        }

        public IObservable<RdfTargetFrame> OnFrameAdd => _proxy.OnFrameAdd;

        public Task<RdfTelemetry> ReadTelemetry()
        {
            return _proxy.ReadTelemetry();
        }
        public int PelengatorNumber => _proxy.PelengatorNumber;
        public IObservable<int> PelengatorNumberChanged => _proxy.PelengatorNumberChanged;

        public Task<RdfConfig> ReadConfig()
        {
            return _proxy.ReadConfig();
        }

        public Task WriteConfig(RdfConfig value)
        {
            return _proxy.WriteConfig(value);
        }

        public Task<AntennTypeEnum> GetAntennType()
        {
            return _proxy.GetAntennType();
        }

        public Task<IRdfSelfControlData> GetSelfControlState()
        {
            return _proxy.GetSelfControlState();
        }

        public Task RunSelfControl()
        {
            return _proxy.RunSelfControl();
        }

        public Task<IRdfFileUpload> GetFileUploadIfc()
        {
            return _proxy.GetFileUploadIfc();
        }
    }
}

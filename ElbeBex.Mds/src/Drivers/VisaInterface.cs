/*
 * Serves ITextInterface over a VISA message-based session and hands instance work to a single task
 * scheduler. Open remembers the device and queues InternalOpen. Write, ReadString, ReadByteArray
 * and Query throw at once if no session exists; otherwise they queue the call, and each of their
 * workers calls _ts.VerifyAccess first. Discovery lists every resource except ASRL ones and asks
 * each for *IDN? to build DeviceInfo entries. Close and Dispose release the session, and Dispose
 * also disposes the scheduler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommonKit;
using NationalInstruments.VisaNS;

namespace ElbeBex.Mds.Drivers
{
    public class VisaInterface : ITextInterface
    {
        //=============================================================================================================
        #region Fields and Constructor
        private MessageBasedSession     _mbSession;
        /// <summary>
        /// Open, the interface discovery methods and all session I/O are queued through
        /// _taskFactory onto this scheduler, so session work does not run on the caller's thread.
        /// </summary>
        private readonly SingleThreadTaskScheduler _ts;
        private readonly TaskFactory    _taskFactory;
        /// <summary>
        /// Given both as the factory default and to each StartNew; a task cancelled before it
        /// starts never runs its body.
        /// </summary>
        private readonly CancellationToken _token;
        /// <summary>
        /// Kept apart from the session so Refresh can reopen the same device; Close clears it, but
        /// InternalClose keeps it.
        /// </summary>
        private DeviceInfo              _deviceInfo;


        public VisaInterface(CancellationToken token)
        {
            _ts = new SingleThreadTaskScheduler("VISA", 256);
            _token = token;
            _taskFactory = new TaskFactory(_token, TaskCreationOptions.LongRunning, TaskContinuationOptions.LongRunning, _ts);
        }

        #endregion

        //=============================================================================================================
        #region Public methods

        public DeviceInfo DeviceInfo => _deviceInfo;


        //=============================================================================================================
        public Task Open(DeviceInfo deviceInfo, ProgressCallback progress = null)
        {
            // Runs synchronously on the caller's thread and disposes any earlier session before
            // the new open is queued; it also nulls _deviceInfo, which the next line restores.
            Close();
            _deviceInfo = deviceInfo;
            // The lambda reads the _deviceInfo field when the task runs, not the parameter; the
            // returned task completes once the session is open, or faults with InternalOpen's
            // exception.
            return _taskFactory.StartNew(() => InternalOpen(_deviceInfo,progress), _token);
        }


        //=============================================================================================================
        public Task Refresh(ProgressCallback progress = null)
        {
            // Trace: the session is disposed but _deviceInfo is kept; Open receives that value as
            // its argument before its own Close nulls the field, then writes it back, so the same
            // resource is reopened. If Open was never called, the null info reaches InternalOpen
            // and the task faults.
            InternalClose();
            return Open(_deviceInfo, progress);
        }


        //=============================================================================================================
        public void Close()
        {
            _deviceInfo = null;
            _mbSession?.Dispose();
            _mbSession = null;
        }


        //=============================================================================================================
        void InternalClose()
        {
            _mbSession?.Dispose();
            _mbSession = null;
        }


        //=============================================================================================================
        public static Task<IEnumerable<DeviceInfo>> GetAvailableDevices(ProgressCallback progress = null)
        {
            return Task.Factory.StartNew(() => InternalGetAvailableDevices(progress), TaskCreationOptions.LongRunning);
        }
        /// <summary>
        /// Reached only through an ITextInterface reference, since a static method cannot implement
        /// an interface member; this version runs on the instance scheduler and observes _token.
        /// </summary>
        Task<IEnumerable<DeviceInfo>> ITextInterface.GetAvailableDevices(ProgressCallback progress)
        {
            return _taskFactory.StartNew(() => InternalGetAvailableDevices(progress), _token);
        }



        //=============================================================================================================
        public static Task<IEnumerable<string>> GetAvailableResources(ProgressCallback progress = null)
        {
            return Task.Factory.StartNew(InternalGetAvailableResources, TaskCreationOptions.LongRunning);
        }

        Task<IEnumerable<string>> ITextInterface.GetAvailableResources(ProgressCallback progress)
        {
            return _taskFactory.StartNew(InternalGetAvailableResources, _token);
        }
        

        //=============================================================================================================
        public Task Write(string response)
        {
            // Checked synchronously, so with no session this throws to the caller instead of
            // faulting the returned task. _mbSession is assigned only when InternalOpen runs, so
            // Open's task must have completed.
            if (!IsOpenConnection)
                throw new Exception($"Нет доступного соединения с устройством. Попробуйте вызвать метод '{nameof(Open)}'");

            return _taskFactory.StartNew(() => InternalWrite(response), _token);
        }


        //=============================================================================================================
        public Task<string> ReadString()
        {
            if (!IsOpenConnection)
                throw new Exception($"Нет доступного соединения с устройством. Попробуйте вызвать метод '{nameof(Open)}'");

            return _taskFactory.StartNew(InternalReadString,_token);
        }


        //=============================================================================================================
        public Task<byte[]> ReadByteArray()
        {
            if (!IsOpenConnection)
                throw new Exception($"Нет доступного соединения с устройством. Попробуйте вызвать метод '{nameof(Open)}'");

            return _taskFactory.StartNew(InternalReadByteArray, _token);
        }


        //=============================================================================================================
        public Task<string> Query(string query)
        {
            if (!IsOpenConnection)
                throw new Exception($"Нет доступного соединения с устройством. Попробуйте вызвать метод '{nameof(Open)}'");

            // Query sends and reads within one queued task; a Write followed by ReadString are two
            // tasks, and other work queued in the meantime may run between them.
            return _taskFactory.StartNew(()=>InternalQuery(query), _token);
        }

        
        #endregion


        //=============================================================================================================
        #region Other properties

        public bool IsOpenConnection => _mbSession != null;


        //=============================================================================================================
        public void Dispose()
        {
            Close();
            _ts?.Dispose();
        }

        #endregion

        //=============================================================================================================
        #region Private functions

        void InternalOpen(DeviceInfo deviceInfo, ProgressCallback progress)
        {
            // All the session workers begin with this call; the discovery workers, which use their
            // own temporary sessions, do not make it.
            _ts.VerifyAccess();
            progress = progress ?? ((m, d) => { });
            progress($"Подключаемся к {deviceInfo.Vendor} {deviceInfo.Model}", 0);
            
            // The explicit cast throws InvalidCastException when the resource opens as a session
            // type that is not message-based.
            _mbSession = (MessageBasedSession)ResourceManager.GetLocalManager().Open(deviceInfo.ResourceName);
            _mbSession.DefaultBufferSize = 12800;
            _mbSession.Timeout = 3000; // Иначе долго коннектится
            if (_mbSession == null)
                throw new Exception($"Не удалось создать соединение с {deviceInfo.Vendor} {deviceInfo.Model}");

            progress($"Соединение с {deviceInfo.Vendor} {deviceInfo.Model} успешно установлено", 0);
        }



        //=============================================================================================================
        static IEnumerable<DeviceInfo> InternalGetAvailableDevices(ProgressCallback progress = null)
        {
            progress = progress ?? ((m, d) => { });
            var devices = new List<DeviceInfo>();
            progress("Поиск устройств",0);
            var res = InternalGetAvailableResources();
            foreach (var str in res)
            {
                progress(str,0.5);

                MessageBasedSession tmpSession = null;
                try
                {
                    tmpSession = (MessageBasedSession)ResourceManager.GetLocalManager().Open(str);
                    // *IDN? is the standard SCPI identification query; fields 0, 1 and 2 of its
                    // comma-separated reply become vendor, model and serial number. A reply with
                    // fewer than three fields throws IndexOutOfRangeException before Add, so that
                    // resource is skipped.
                    var resp = tmpSession.Query("*IDN?").Split(',');
                    devices.Add(new DeviceInfo
                    {
                        Vendor = resp[0],
                        Model = resp[1],
                        SerialNumber = resp[2],
                        ResourceName = str
                    });

                    progress($"Производитель: {resp[0]}. Модель: {resp[1]}. Серийный номер: {resp[2]}", 0.5);
                    // This runs only on success; on a failure earlier in the block the session is
                    // disposed in the catch.
                    tmpSession.Dispose();
                }
                catch (Exception)
                {
                    // Any exception from opening, querying or parsing drops only this resource,
                    // and the loop continues with the next one.
                    tmpSession?.Dispose();
                    // ignored
                }
            }


            progress("Поиск успешно завершен", 1);
            return devices;
        }

    
        //=============================================================================================================
        private static IEnumerable<string> InternalGetAvailableResources()
        {
            IEnumerable<string> res = new List<string>();
            try
            {
                // "?*" matches every resource. The Where is lazy and drops names starting with
                // ASRL in any letter case each time the result is enumerated.
                res =  ResourceManager.GetLocalManager().FindResources("?*").Where(a => !a.StartsWith("ASRL", StringComparison.OrdinalIgnoreCase));
            }
            catch (ArgumentException)
            {
                // ignored
            }

            return res;
        }


        //=============================================================================================================
        void InternalWrite(string response)
        {
            _ts.VerifyAccess();
            // Assumes _mbSession is set; the public Write checked that when the task was queued,
            // not when it runs.
            _mbSession.Write(response);
        }


        //=============================================================================================================
        string InternalReadString()
        {
            _ts.VerifyAccess();
            return _mbSession.ReadString();
        }


        //=============================================================================================================
        byte[] InternalReadByteArray()
        {
            _ts.VerifyAccess();
            return _mbSession.ReadByteArray();
        }

        //=============================================================================================================
        string InternalQuery(string query)
        {
            _ts.VerifyAccess();
            return _mbSession.Query(query);
        }

    
        #endregion

       
    }
}

/*
 * Fans RDF frame, state and target-action events out to a set of exporters and writes sampled
 * logs. As an IHandle for the three event types, each event is passed to every exporter under one
 * lock. Frames also go into a stream buffered every LogSampleInterval, and the last frame per
 * device and channel becomes one log line. State events are logged when they change or when 10
 * seconds have passed. Two timers call each exporter's SecondTick every second and Tick every 100
 * ms. Exporters are built from settings by type, and their changes plus add and remove notices go
 * out through OnChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Caliburn.Micro;
using ElbeBex.Core;
using ElbeBex.UrbNet;

namespace ElbeBex.Rdf
{
    /// <summary>
    /// Carries one frame with the device path and pelengator number; used both for forwarding to
    /// exporters and for the per-second frame log.
    /// </summary>
    public class RdfExportFrameEvent
    {
        public string DevicePath { get; private set; }
        public RdfTargetFrame RdfTargetFrame { get; private set; }
        public int PelengatorNumber { get; private set; }

        public RdfExportFrameEvent(string devicePath, RdfTargetFrame rdfTargetFrame, int pelengatorNumber)
        {
            DevicePath = devicePath;
            RdfTargetFrame = rdfTargetFrame;
            PelengatorNumber = pelengatorNumber;
        }
    }

    /// <summary>
    /// Equality uses DevicePath, RdfState and PelengatorNumber; Handle(RdfExportStateEvent) relies
    /// on it to skip logging a state that has not changed.
    /// </summary>
    public class RdfExportStateEvent : IEquatable<RdfExportStateEvent>
    {
        public RdfExportStateEvent(string devicePath, RdfState rdfState, int pelengatorNumber)
        {
            DevicePath = devicePath;
            RdfState = rdfState;
            PelengatorNumber = pelengatorNumber;
        }

        public string DevicePath { get; private set; }

        public RdfState RdfState { get; set; }

        public int PelengatorNumber { get; set; }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact runtime type must match, so an instance of a derived type is never equal
            // to this one.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((RdfExportStateEvent) obj);
        }

        public bool Equals(RdfExportStateEvent other)
        {
            if (ReferenceEquals(null, other))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // RdfState is compared through object.Equals, so the result depends on RdfState's own
            // equality.
            return string.Equals(DevicePath, other.DevicePath) && Equals(RdfState, other.RdfState) &&
                   PelengatorNumber == other.PelengatorNumber;
        }

        public override int GetHashCode()
        {
            // Combines the three fields with the 397 multiply-and-xor pattern, so events that are
            // equal by Equals hash alike.
            return
                ((((DevicePath.With(_ => _.GetHashCode()) * 397) ^
                    RdfState.With(_ => _.GetHashCode())) * 397) ^
                  PelengatorNumber);
        }

        /// <summary>
        /// Both operators use the static object.Equals, which handles null on either side before it
        /// calls the override.
        /// </summary>
        public static bool operator ==(RdfExportStateEvent left, RdfExportStateEvent right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(RdfExportStateEvent left, RdfExportStateEvent right)
        {
            return !Equals(left, right);
        }
    }

    /// <summary>
    /// Instance methods may be called from the timer threads, the event aggregator and the UI;
    /// _sync guards the exporter list.
    /// </summary>
    class RdfExportService : IRdfExportService, IHandle<RdfExportFrameEvent>, IHandle<RdfExportStateEvent>, IHandle<RdfExportTargetAction>
    {
        private readonly object _sync = new object();
        /// <summary>
        /// Loggers live under &lt;AppDataFolder&gt;/logs, with one subfolder per pelengator and
        /// frame channel or state.
        /// </summary>
        private readonly NLogLoggerList _logList;
        private readonly List<IRdfExporter> _exporters = new List<IRdfExporter>();
        /// <summary>
        /// Merges exporter Update notices with Add and Remove notices for OnChanged subscribers.
        /// </summary>
        private readonly Subject<RdfExportAction> _onChangeSubject = new Subject<RdfExportAction>();
        /// <summary>
        /// Frames waiting for the next sampled log write.
        /// </summary>
        private readonly Subject<RdfExportFrameEvent> _logStream = new Subject<RdfExportFrameEvent>();
        
        /// <summary>
        /// Last state event received and the time it was last written to the log; both are used to
        /// throttle state logging.
        /// </summary>
        private RdfExportStateEvent _lastState;
        private DateTime _lastUpdateStateTime;
        private IDisposable _timer;
        private IDisposable _timer2;
        
        /// <summary>
        /// Read only once, when the constructor sets up the buffer, so assigning it after
        /// construction does not change the sampling.
        /// </summary>
        public TimeSpan LogSampleInterval = TimeSpan.FromMilliseconds(1000);
        

        public RdfExportService()
        {
            _logList = new NLogLoggerList(System.IO.Path.Combine(IoC.Get<IAppInfo>().AppDataFolder, "logs"));
            // Both timers read the exporter list under _sync, so they do not run while
            // exporters are added or removed.
            _timer = Observable.Interval(TimeSpan.FromSeconds(1)).Subscribe(_ => { lock (_sync) _exporters.ForEach(__ => __.SecondTick(_)); });
            // TimeInterval passes the actual time since the previous tick, about 100 ms, to each
            // exporter's Tick.
            _timer2 = Observable.Interval(TimeSpan.FromMilliseconds(100)).TimeInterval().Subscribe(_ => { lock (_sync) _exporters.ForEach(__ => __.Tick(_.Interval)); });

            // Every LogSampleInterval the collected frames are passed to WriteToLogger as one
            // batch.
            _logStream.Buffer(LogSampleInterval).Subscribe(WriteToLogger);
        }

        private void WriteToLogger(IEnumerable<RdfExportFrameEvent> rdfExportFrameEvents)
        {
            // Keeps only the last frame per device and channel in the batch. For example, three
            // frames for channel 5 of one device within a second give one log line.
            var query = rdfExportFrameEvents
                .GroupBy(d=> d.DevicePath + "_" + d.RdfTargetFrame.ChannelNumber)
                .Select(events => events.Last());

            foreach (var rdfExportFrameEvent in query)
            {
                // Channel is padded to 3 characters, frequency to 10 with no decimals, and
                // direction and back direction to 6 with one decimal.
                var text =
                    $"#{rdfExportFrameEvent.RdfTargetFrame.ChannelNumber,3:N0} | {rdfExportFrameEvent.RdfTargetFrame.Freq,10:N0} Мгц | {rdfExportFrameEvent.RdfTargetFrame.Direction,6:N1} ° | ~{rdfExportFrameEvent.RdfTargetFrame.BackDirection,6:N1} ° |";
                // The logger name uses the hash of the text of PelengatorNumber + Freq +
                // ChannelNumber. For example, pelengator 1, frequency 150 and channel 5 give the
                // hash of "156".
                var hashcode =((rdfExportFrameEvent.PelengatorNumber + rdfExportFrameEvent.RdfTargetFrame.Freq +  rdfExportFrameEvent.RdfTargetFrame.ChannelNumber).ToString()).GetHashCode();
                // The folder is RDF-<pelengator>/<freq> МГц #<channel>, so each pelengator,
                // frequency and channel gets its own daily files.
                _logList[$"FRAME[{rdfExportFrameEvent.DevicePath}_{hashcode}]", "RDF-" + rdfExportFrameEvent.PelengatorNumber, $"{rdfExportFrameEvent.RdfTargetFrame.Freq} МГц #{rdfExportFrameEvent.RdfTargetFrame.ChannelNumber}"].Info(text);
            }
        }
        
        /// <summary>
        /// The frame enters the log stream before it is forwarded. Each exporter must implement
        /// IHandle&lt;RdfExportFrameEvent&gt;, or the cast throws InvalidCastException.
        /// </summary>
        public void Handle(RdfExportFrameEvent message)
        {
            _logStream.OnNext(message);
            lock (_sync)
            {
                foreach (var rdfExporter in _exporters)
                {
                    ((IHandle<RdfExportFrameEvent>) rdfExporter).Handle(message);
                }
            }
        }

        public IObservable<RdfExportAction> OnChanged
        {
            get { return _onChangeSubject; }
        }

        /// <summary>
        /// The exporter is listed under the lock first. Its own change notices are then forwarded
        /// as Update actions, and finally an Add action is published.
        /// </summary>
        private void InternalAddExporter(IRdfExporter exporter)
        {
            lock (_sync)
            {
                _exporters.Add(exporter);
            }

            exporter.OnChanged.Select(d => new RdfExportAction(RdfExportActionType.Update, d)).Subscribe(_onChangeSubject);
            _onChangeSubject.OnNext(new RdfExportAction(RdfExportActionType.Add, exporter.GetInfo()));
        }

        /// <summary>
        /// An unknown id is ignored. The exporter is disposed and removed under the lock, and the
        /// Remove notice is sent after the lock with info read from the disposed exporter.
        /// </summary>
        public void RemoveExporter(Guid id)
        {
            IRdfExporter exporter;

            lock (_sync)
            {
                exporter = _exporters.FirstOrDefault(d => d.Id == id);

                if (exporter == null)
                    return;
                
                exporter.Dispose();
                _exporters.Remove(exporter);
            }

            _onChangeSubject.OnNext(new RdfExportAction(RdfExportActionType.Remove, exporter.GetInfo()));
        }

        /// <summary>
        /// Looks up the exporter under the lock but calls Update outside it, so the exporter's
        /// reconfiguration does not hold up ticks or event forwarding.
        /// </summary>
        public void UpdateSettings(RdfExportSettings settings)
        {
            IRdfExporter exporter;

            lock (_sync)
            {
                exporter = _exporters.FirstOrDefault(d => d.Id == settings.Id);
                if (exporter == null)
                    return;
            }
            
            exporter.Update(settings);
        }

        /// <summary>
        /// Snapshot of every exporter's info, taken under the lock.
        /// </summary>
        public RdfExportInfo[] GetExist()
        {
            lock (_sync)
            {
                return _exporters.Select(d => d.GetInfo()).ToArray();
            }
        }

        /// <summary>
        /// Only TcpIp and Arp95 create an exporter; any other type is ignored without an error.
        /// </summary>
        public void AddExporter(RdfExportSettings settings)
        {
            IRdfExporter exporter = null;

            switch (settings.Type)
            {
                case RdfExportType.TcpIp:
                    exporter = new TcpIpRdfExporter(settings);
                    break;
                case RdfExportType.Arp95:
                    exporter = new Arp95RdfExporter(settings);
                    break;
            }

            if (exporter != null) 
                InternalAddExporter(exporter);
        }

        /// <summary>
        /// Adds each saved exporter. AddExporter does not check for an existing Id, so loading the
        /// same list twice gives duplicates.
        /// </summary>
        public void LoadSettings(RdfExportListSettings sett)
        {
            foreach (var rdfExportSettingse in sett)
            {
                AddExporter(rdfExportSettingse);
            }
        }

        /// <summary>
        /// Collects the current settings of every exporter under the lock into a new list.
        /// </summary>
        public RdfExportListSettings SaveSettings()
        {
            var rdfExportSettingsList =  new RdfExportListSettings();
            lock (_sync)
            {
                rdfExportSettingsList.AddRange(_exporters.Select(d=>d.GetSettings()));
            }

            return rdfExportSettingsList;
        }
        
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// On a worker thread, disposes every exporter and the logger list, then the two timers,
        /// and only then sets IsDisposed.
        /// </summary>
        public Task DisposeAsync()
        {
            return Task.Run(() =>
                      {
                          lock (_exporters)
                          {
                              foreach (var rdfExporter in _exporters)
                              {
                                  rdfExporter.Dispose();
                              }
                              _logList.Dispose();
                          }
                          _timer.Dispose();
                          _timer2.Dispose();
                          IsDisposed = true;
                      });
        }

        /// <summary>
        /// Every state event reaches the exporters; only the log write is throttled below.
        /// </summary>
        public void Handle(RdfExportStateEvent message)
        {
            lock (_sync)
            {
                foreach (var rdfExporter in _exporters)
                {
                    ((IHandle<RdfExportStateEvent>) rdfExporter).Handle(message);
                }
            }

            // An equal state seen within 10 s of the last write is not logged.
            // _lastUpdateStateTime moves only on a write, so an unchanging state is written about
            // once every 10 s. _lastState is one field for all devices, so alternating devices are
            // never equal.
            if (_lastState != null && _lastState.Equals(message) && ((DateTime.Now - _lastUpdateStateTime) < TimeSpan.FromSeconds(10)))
            {
                _lastState = message;
                return;
            }

            _lastState = message;
            _lastUpdateStateTime = DateTime.Now;

            // State, work mode and connection state, each padded to 20 characters.
            var text = $"{message.RdfState.State,20}|" +
                       $"{message.RdfState.WorkMode,20}|" +
                       $"{message.RdfState.ConnectionState,20}|";
            // Written to the RDF-<pelengator>/Состояние folder through a logger named
            // STATE[<device path>].
            _logList["STATE["+message.DevicePath + "]","RDF-"+message.PelengatorNumber,"Состояние"].Info(text);
        }

        /// <summary>
        /// Target actions are only forwarded; they are not logged.
        /// </summary>
        public void Handle(RdfExportTargetAction message)
        {
            lock (_sync)
            {
                foreach (var rdfExporter in _exporters)
                {
                    ((IHandle<RdfExportTargetAction>) rdfExporter).Handle(message);
                }
            }
        }

    }

}

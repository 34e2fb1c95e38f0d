/*
 * Collects events from chosen devices on the virtual net and passes them on both live and into a
 * history buffer. A device is added by virtual path: the path is first looked up through the
 * device map service, then a subscription is made on this object's dispatcher thread and stored
 * under that path, and ListenDeviceAdded or ListenDeviceRemoved reports each change to the list.
 * Each incoming event is wrapped as an EventMessage, published to OnMessages and then enqueued.
 * Adding, removing and listing subscriptions go through the dispatcher, while the message buffer
 * is guarded by the _sync lock instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Threading;
using Tormeno.Net;
using Tormeno.Net.Driver;
using Tormeno.Net.Driver.EVENT;
using Tormeno.Net.FrontEnd;
using ElbeBex.Core.Common;
using ElbeBex.Core.Extentions;

namespace ElbeBex.UrbNet
{
    public class EventService : DispatcherObject, IEventService
    {
        private readonly iVirtualNet _defaultNet;
        private readonly EventPreprocessor _events;
        private readonly IDeviceMapService _map;
        /// <summary>
        /// Active subscriptions keyed by device virtual path; holding one entry per path keeps a
        /// device from being subscribed twice.
        /// </summary>
        private readonly SortedList<string, EventPreprocessor.Subscriptor> _subscriptors = new SortedList<string,EventPreprocessor.Subscriptor>();
        private readonly Subject<EventMessage> _onMessage = new Subject<EventMessage>();
        private readonly Subject<string> _listenDeviceRemoved = new Subject<string>();
        private readonly Subject<string> _listenDeviceAdded = new Subject<string>();
        
        private readonly object _sync = new object();
        /// <summary>
        /// History of received messages, created with a size of 10,000; GetMessages, ClearBuffer
        /// and OnEvent touch it under _sync.
        /// </summary>
        private readonly FixedSizedQueue<EventMessage> _messages = new FixedSizedQueue<EventMessage>(10*1000);

        public EventService(iVirtualNet defaultNet)
        {
            _defaultNet = defaultNet;
            _events = new EventPreprocessor(defaultNet);            
            // The map comes from the UrbNetService singleton rather than from defaultNet, and here
            // it serves only to confirm that a path exists before subscribing.
            _map = UrbNetHelper.GetMap(UrbNetService.Instance);
        }

        public bool IsDisposed { get; set; }

        public Task DisposeAsync()
        {
            // Returns an already started no-op task; subscriptions are released by
            // DisposeOnceAsync, not here.
            return Task.Factory.StartNew(() => { });
        }

        public Task DisposeOnceAsync()
        {
            // Disposes every subscription and empties the list on the UrbNetService dispatcher; no
            // ListenDeviceRemoved notification is sent for these devices.
            return UrbNetService.Instance.Dispatcher.InvokeAsync(
                () =>
                {
                    foreach (var l in _subscriptors)
                    {
                        l.Value.Dispose();
                    }
                    _subscriptors.Clear();
                }).Task;
        }

        public async Task AddListenDevice(string path)
        {
            DeviceInfo dev;
            // The lookup is awaited before switching to the dispatcher, so an unknown path fails
            // here without touching the subscription list, and the exception is replaced by one
            // that names the path.
            try
            {
                dev = await _map.GetDevice(path);
            }
            catch (DeviceNotFoundException)
            {
                throw new DeviceNotFoundException("Couldn't connect event listener. Device {0} not found".FormatWith(path));
            }
            // InternalAddDevice checks the thread with VerifyAccess, so it has to be marshalled
            // onto the dispatcher here rather than called directly.
            await Dispatcher.InvokeAsync(
                () =>
                {
                    InternalAddDevice(dev);
                });
        }

        public Task<string[]> ListenDevices()
        {
            return Dispatcher.InvokeAsync(() => _subscriptors.Select(a => a.Key).ToArray()).Task;
        }

        public IObservable<string> ListenDeviceAdded { get { return _listenDeviceAdded; } }

        public IObservable<string> ListenDeviceRemoved { get { return _listenDeviceRemoved; }  }

        public Task RemoveListenDevice(string path)
        {
            return Dispatcher.InvokeAsync(() => InternalRemoveDevice(path)).Task;
        }

        private void InternalRemoveDevice(string path)
        {
            // Throws when not on the dispatcher thread; RemoveListenDevice marshals the call. An
            // unknown path is ignored and nothing is reported.
            VerifyAccess();
            if (_subscriptors.ContainsKey(path))
            {
                // The subscription is disposed and removed before the notification, so
                // ListenDeviceRemoved listeners already find the device gone from ListenDevices.
                _subscriptors[path].Dispose();
                _subscriptors.Remove(path);
                _listenDeviceRemoved.OnNext(path);
            }
        }

        public EventMessage[] GetMessages(Func<EventMessage, bool> filter, int skip, int count)
        {
            // Filtering happens before paging: with 50 matching messages, skip 10 and count 20
            // return matches 11 through 30. ToArray runs inside the lock, so OnEvent cannot
            // enqueue while the query is enumerated.
            lock (_sync)
            {
                return _messages.Where(filter).Skip(skip).Take(count).ToArray();
            }
        }

        public IObservable<EventMessage> OnMessages { get { return _onMessage; } }

        public void ClearBuffer()
        {
            lock (_sync)
            {
                _messages.Clear();
            }
        }

        public long MessageCount()
        {
            return _messages.Count;
        }

        private void InternalAddDevice(DeviceInfo info)
        {
            VerifyAccess();
            var vpath = info.VirtualPath;
            // The net device is resolved before the duplicate check; a path that is already
            // subscribed returns here quietly and raises no ListenDeviceAdded.
            var device = _defaultNet.Map.getDevice(new NetPath(vpath));
            if (_subscriptors.ContainsKey(vpath))
            {
                return;
            }
            var subscribe = _events.subscribe(device, OnEvent);
            _subscriptors.Add(vpath, subscribe);
            // Translation is switched on only after the subscription is stored; ListenDeviceAdded
            // then reports the virtual path.
            subscribe.EnableTranslation = true;
            _listenDeviceAdded.OnNext(vpath);
        }

        private void OnEvent(iRemoteClientInterface arg1, Message arg2)
        {
            // Live observers get the message before it is buffered, so a subscriber calling
            // GetMessages from its handler will not find it yet; only the enqueue is locked.
            var message = new EventMessage(arg1, arg2);
            _onMessage.OnNext(message);
            lock(_sync)
            {
                _messages.Enqueue(message);
            }
        }
    }
}

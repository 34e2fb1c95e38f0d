/*
 * Handles frame, state and target-action messages for one device path and keeps exporter-specific
 * settings as a string. Update copies the common settings, loads a fresh TSettigns from the Custom
 * string, hands it to the subclass and announces the change. GetSettings and GetInfo rebuild the
 * settings from the subclass, so InternalGetCustomSettings must work once
 * InternalUpdateCustomSettings has run. Changes to IsConnected, Description or settings are pushed
 * to OnChanged subscribers until Dispose.
 */
using System;
using System.Reactive.Subjects;
using Caliburn.Micro;

namespace ElbeBex.Rdf
{
    public abstract class BaseRdfExporter<TSettigns> : IRdfExporter
        where TSettigns : IStringSerializable, new()
    {
        protected abstract void InternalHandle(RdfTargetFrame rdfTargetFrame);
        protected abstract void InternalHandle(RdfState rdfTargetFrame);
        protected abstract void InternalHandle(RdfTargetAction rdfTargetFrame);

        protected abstract void InternalUpdateCustomSettings(TSettigns settings);
        protected abstract TSettigns InternalGetCustomSettings();

        /// <summary>
        /// The subject is disposed before IsDisposed is set; afterwards Handle, Update and change
        /// notifications all return early.
        /// </summary>
        public virtual void Dispose()
        {
            _onChangeSubject.Dispose();
            IsDisposed = true;
        }

        private readonly Subject<RdfExportInfo> _onChangeSubject = new Subject<RdfExportInfo>();

        public bool IsDisposed { get; private set; }
        public Guid Id { get; protected set; }
        public RdfExportType Type { get; protected set; }
        public string DevicePath { get; protected set; }

        private bool _isConnected;
        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                // Setting the same value raises nothing, so subscribers see only real changes.
                if (value.Equals(_isConnected)) return;
                _isConnected = value;
                InternalRiseChangedEvent();
            }
        }

        private string _description;
        public string Description
        {
            get { return _description; }
            set
            {
                if (value == _description) return;
                _description = value;
                InternalRiseChangedEvent();
            }
        }
        
        private void InternalRiseChangedEvent()
        {
            if(IsDisposed) return;
            _onChangeSubject.OnNext(GetInfo());
        }

        public IObservable<RdfExportInfo> OnChanged { get { return _onChangeSubject; } }

        /// <summary>
        /// Messages for other device paths are ignored; a matching event reaches the frame hook
        /// first and then the whole-event hook.
        /// </summary>
        public virtual void Handle(RdfExportFrameEvent message)
        {
            if (IsDisposed)
                return;

            if (message.DevicePath != DevicePath)
                return;
            InternalHandle(message.RdfTargetFrame);
            InternalHandle(message);
        }

        protected virtual void InternalHandle(RdfExportFrameEvent rdfTargetFrame)
        {
        }

        public RdfExportInfo GetInfo()
        {
            return new RdfExportInfo() { Id = Id, Settings = GetSettings() , IsConnected = IsConnected, Description = Description};
        }

        /// <summary>
        /// Id, Type and DevicePath change first, so later messages are filtered against the new
        /// path. The closing notification calls GetInfo, which asks the subclass for its settings
        /// again.
        /// </summary>
        public void Update(RdfExportSettings settings)
        {
            if (IsDisposed)
                return;

            Id = settings.Id;
            Type = settings.Type;
            DevicePath = settings.DevicePath;

            // A new settings object is built each time, so values missing from Custom take the
            // TSettigns defaults rather than the previous values.
            var castomSettings = new TSettigns();
            castomSettings.Load(settings.Custom);

            InternalUpdateCustomSettings(castomSettings);
            InternalRiseChangedEvent();
        }

        public virtual void SecondTick(long delta)
        { }

        public RdfExportSettings GetSettings()
        {
            return new RdfExportSettings
                       {
                           Custom = InternalGetCustomSettings().Save(),
                           Id = Id,
                           Type = Type,
                           DevicePath = DevicePath
                       };
        }

        public virtual void Tick(TimeSpan l)
        {
        }

        public void Handle(RdfExportStateEvent message)
        {
            if (IsDisposed)
                return;

            if (message.DevicePath != DevicePath)
                return;

            InternalHandle(message.RdfState);
        }
        
        public virtual void Handle(RdfExportTargetAction message)
        {
            if (IsDisposed)
                return;

            if (message.DevicePath != DevicePath)
                return;

            InternalHandle(message.RdfTargetAction);
        }
    }
}

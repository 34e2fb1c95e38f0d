/*
 * Wraps one configuration record of a device for editing. It creates a value instance from the
 * record's type, builds an editor widget for that instance, and links the widget to a parent
 * through an event broker. Widget events either flag unsaved changes or trigger ApplyChanges.
 * ApplyChanges writes the value through the driver, reads it back, and publishes
 * PropertyChangedEvent, or PropertyChangedErrorEvent on failure. ApplyChanges sets IsBusy while it
 * runs, and both ApplyChanges and Update return at once if IsBusy is already set.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Tormeno.Net.Desc;
using ElbeBex.UrbNet;
using ElbeBex.View;
using EventMessage = ElbeBex.View.EventMessage;

namespace ElbeBex.Cfg
{
    /// <summary>
    /// Класс-обертка для отображения св-в устройства в графическом пользовательском интерфейсе
    /// </summary>
    public class CfgPropertyViewModel : Screen, IEventable
    {
        private readonly ICfgComplex _driver;
        private readonly CfgComplexRecordInfo _info;

        /// <summary>
        /// Значение св-ва устдройства
        /// </summary>
        private readonly Instance _instance;
        private bool _isBusy;

        /// <summary>
        /// Есть ли не применненные изменения
        /// </summary>
        private bool _hasChanges;

        private bool _isPined;

        public CfgPropertyViewModel(IEventable parent, ICfgComplex driver, CfgComplexRecordInfo info)
        {
            _driver = driver;
            _info = info;

            // The parent and Field are passed as lambdas that read them when called, not as their
            // current values; Field is still null at this point.
            Broker = new DefaultEventBroker(() => parent, () => new[] {Field});

            // The widget edits this object, Write sends it, and read-backs are copied into it.
            _instance = info.ValueType.instantiate();

            Field = InstanceWidgetFactory.CreateInstancaAdapter(_instance, this);
            if (Field != null)
            {
                Field.IsHeaderVisible = false;
            }

            // E: Изменение значения пользователем
            Broker.OnEvent.OfType<ValueChangedByUserEvent>().Subscribe(_ => HasChanges = true);

            // E: Применение изменений
            Broker.OnEvent.OfType<AcceptChangesEvent>().Subscribe(_ => ApplyChanges());

            // Takes the first element of the record's path. An empty path makes First throw, which
            // stops construction.
            GroupName = info.Path.First();
            IsWeekRef = info.IsWeak;
            DisplayName = info.Title;
        }

        #region Properties

        public CfgComplexRecordInfo Record
        {
            get { return _info; }
        }

        public string GroupName { get; private set; }

        public bool HasChanges
        {
            get { return _hasChanges; }
            set
            {
                if (value.Equals(_hasChanges)) return;
                _hasChanges = value;
                NotifyOfPropertyChange(() => HasChanges);
            }
        }

        public bool IsPined
        {
            get { return _isPined; }
            set
            {
                if (value.Equals(_isPined)) return;
                _isPined = value;
                NotifyOfPropertyChange(() => IsPined);
            }
        }

        public void Pin()
        {
            IsPined = !IsPined;
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (value.Equals(_isBusy)) return;
                _isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        #endregion

        /// <summary>
        /// Resets only the local instance; nothing reaches the device until ApplyChanges.
        /// HasChanges is set so the reset counts as a pending change.
        /// </summary>
        public void SetToDefault()
        {
            _instance.resetToDefault();
            HasChanges = true;
            Broker.Publish(new ValueUpdatedEvent());
        }

        public async void ApplyChanges()
        {
            // While a write is running, a second accept is dropped, not queued.
            if (IsBusy) return;
            try
            {
                IsBusy = true;
                await _driver.Write(_info.Id, _instance);

                // Reading back after the write makes the instance and HasChanges reflect what the
                // device stored.
                await InternalUpdate();
                Broker.Publish(new PropertyChangedEvent(_info));
            }
            catch (Exception ex)
            {
                // Failures of the write or the read-back are published upward rather than
                // rethrown.
                Broker.Publish(new PropertyChangedErrorEvent(ex, _info));
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async Task Update()
        {
            if (IsBusy) return;
            try
            {
                await InternalUpdate();
            }
            catch (Exception ex)
            {
                Broker.Publish(new PropertyChangedErrorEvent(ex, _info));
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Copies into the existing instance rather than replacing it, so the widget built around
        /// it keeps the same object. It then clears HasChanges, and ValueUpdatedEvent signals the
        /// widget to refresh.
        /// </summary>
        private async Task InternalUpdate()
        {
            var val = await _driver.Read(_info.Id);
            _instance.copyFrom(val);
            HasChanges = false;
            Broker.Publish(new ValueUpdatedEvent());
        }

        #region IEventable

        public IInstanceViewModel Field { get; private set; }

        public IEventBroker Broker { get; private set; }

        public bool IsWeekRef { get; set; }

        #endregion
    }

    /// <summary>
    /// Ошибка при обновлении св-в
    /// </summary>
    public class PropertyChangedErrorEvent : EventMessage
    {
        /// <summary>
        /// Bubble direction sends the error up from this model toward its parent.
        /// </summary>
        public PropertyChangedErrorEvent(Exception ex, CfgComplexRecordInfo info) : base(EventDirection.Bubble)
        {
            Ex = ex;
            Info = info;
        }

        public Exception Ex { get; private set; }

        public CfgComplexRecordInfo Info { get; private set; }
    }

    /// <summary>
    /// Применены св-ва устройства
    /// </summary>
    public class PropertyChangedEvent : EventMessage
    {
        /// <summary>
        /// Sent after a successful write and read-back, carrying the record that was applied.
        /// </summary>
        public PropertyChangedEvent(CfgComplexRecordInfo info) : base(EventDirection.Bubble)
        {
            Info = info;
        }

        public CfgComplexRecordInfo Info { get; set; }
    }
}

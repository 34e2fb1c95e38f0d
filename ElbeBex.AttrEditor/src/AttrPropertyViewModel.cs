/*
 * Presents one remote property as an editable element around a single value instance, which the
 * Field view model wraps. Update reads the property on a background task and copies the result
 * into that instance, while AcceptChanges writes the instance and then reads it back. Both paths
 * share IsBusy to skip overlapping work and report failures through IsError and ErrorMessage.
 * SetToDefault changes only the local value until the changes are accepted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using Tormeno.Net.Desc;
using ElbeBex.UrbNet;
using ElbeBex.View;

namespace ElbeBex.AttrEditor
{
    public class AttrPropertyViewModel : AttrElementBase
    {
        private readonly IUrbProperty _property;
        private readonly Instance _instance;
        private bool _isReadOnly;
        private string _errorMessage;
        private bool _isError;

        public AttrPropertyViewModel()
            : base(null)
        {

        }
        public AttrPropertyViewModel(IEventable parent, IUrbProperty property) : base(parent)
        {
            _property = property;
            // This is the element's only value instance: reads copy into it and writes send it, so
            // Field stays bound to the same object.
            _instance = _property.CreateValue();
            // OnUIThread waits, so Field is set before the constructor returns and before
            // GetEventItems first runs.
            Execute.OnUIThread(() =>
            {
                using (Application.Current.Dispatcher.DisableProcessing())
                {
                    Field = InstanceWidgetFactory.CreateInstancaAdapter(_instance, this, isConst: _property.Info.IsConst);
                }
            });
            this.Description = String.Format("[{0}] {1}", _property.Info.Name, _property.Info.Description);
            this.DisplayName = _property.Info.Title;
            this.Name = _property.Info.Name;
            this.ElementType = ElementType.Property;
            // A constant property gets both a read-only element and a constant Field widget.
            this.IsReadOnly = _property.Info.IsConst;
        }

        /// <summary>
        /// Uses the same matching as methods: a case-insensitive substring of the name or title, so
        /// an empty filter matches everything.
        /// </summary>
        public override bool Filter(string filterText)
        {
           return ( (_property.Info.Name.IndexOf(filterText, StringComparison.InvariantCultureIgnoreCase) >= 0) || 
                    (_property.Info.Title.IndexOf(filterText, StringComparison.InvariantCultureIgnoreCase) >= 0));
        }

        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                if (value.Equals(_isReadOnly))
                {
                    return;
                }

                _isReadOnly = value;
                NotifyOfPropertyChange(() => IsReadOnly);
            }
        }

        public override void AcceptChanges()
        {
            // Returns before the write finishes.
            Task.Factory.StartNew(InternalAcceptChanges, TaskCreationOptions.LongRunning);
        }

        private async void InternalAcceptChanges()
        {
            if(IsBusy)
            {
                return;
            }
            try
            {
                IsBusy = true;
                // Because of ConfigureAwait(false), the code after the write, including
                // property-change notifications, may run off the UI thread.
                await _property.Write(_instance).ConfigureAwait(false);
                // IsBusy is still true from this write, so the busy check is turned off; otherwise
                // the read-back would return at once. Error flags are cleared only by that read
                // succeeding.
                InternalUpdate(checkIsBusy:false);
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                IsError = true;
            }
            finally
            {
                IsBusy = false;
            }
        }

        protected override System.Collections.Generic.IEnumerable<IEventable> GetEventItems()
        {
            return new IInstanceViewModel[] {Field}; 
        }

        public override void Update()
        {
            // Returns at once, and a refresh requested while busy is skipped inside
            // InternalUpdate.
            Task.Factory.StartNew(() => { InternalUpdate(); }, TaskCreationOptions.LongRunning);
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                if (value == _errorMessage)
                {
                    return;
                }

                _errorMessage = value;
                NotifyOfPropertyChange(() => ErrorMessage);
            }
        }

        public bool IsError
        {
            get =>_isError;
            set
            {
                if (value == _isError)
                {
                    return;
                }

                _isError = value;
                NotifyOfPropertyChange(() => IsError);
            }
        }

        private async void InternalUpdate(bool checkIsBusy = true)
        {
            if (checkIsBusy && IsBusy)
            {
                return;
            }

            IsBusy = true;
            try
            {
                var res = await _property.Read().ConfigureAwait(false);
                // Copies into the existing instance so Field shows the new value without being
                // recreated; HasChanges is then cleared because the local value matches what was
                // read.
                _instance.copyFrom(res);
                this.HasChanges = false;
                this.Broker.Publish(new ValueUpdatedEvent());
                this.IsError = false;
                this.ErrorMessage = null;
            }
            catch (Exception ex)
            {
                // On failure the instance keeps its previous value.
                ErrorMessage = ex.Message;
                IsError = true;
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void SetToDefault()
        {
            // Resets only the local value, and HasChanges keeps it pending until AcceptChanges
            // writes it.
            this._instance.resetToDefault();
            this.HasChanges = true;
            this.Broker.Publish(new ValueUpdatedEvent());
        }

        public IInstanceViewModel Field { get; private set; }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }

}

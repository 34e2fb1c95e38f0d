/*
 * Presents one remote method as an editable element. Argument and return values live in instances
 * created once from the method, each wrapped in a view model built on the UI thread. Accepting
 * changes or refreshing runs the call on a background task, copies the result into the existing
 * return instance and notifies subscribers through the broker. IsBusy drops overlapping calls, and
 * failures surface through IsError and ErrorMessage rather than being thrown.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using Tormeno.Net.Desc;
using ElbeBex.UrbNet;
using ElbeBex.View;

namespace ElbeBex.AttrEditor
{
    public class AttrMethodViewModel : AttrElementBase
    {
        private readonly IUrbMethod _method;
        private readonly Instance _argsInstance;
        private readonly Instance _retInstance;
        private IInstanceViewModel _return;
        private IInstanceViewModel _args;
        private bool _isError;
        private string _errorMessage;

        public AttrMethodViewModel(IEventable parent, IUrbMethod method, int nestingLevel) : base(parent)
        {
            _method = method;
            // Both instances are created once and reused for every call, so the view models built
            // below always point at the same objects.
            _argsInstance = _method.CreateArgs();
            _retInstance = _method.CreateReturn();
            // For a method named Foo with description Bar this gives "[Foo] Bar".
            this.Description = String.Format("[{0}] {1}", _method.Info.Name, _method.Info.Description);
            this.DisplayName = _method.Info.Title;
            this.Name = _method.Info.Name;
            Execute.OnUIThread(() =>
            {
                using (Application.Current.Dispatcher.DisableProcessing())
                {
                    // Arguments are editable and receive the nesting level, while the return value
                    // is built as constant and can only be displayed.
                    Args = InstanceWidgetFactory.CreateInstancaAdapter(_argsInstance, this,
                        nestingLevel: nestingLevel);
                    Return = InstanceWidgetFactory.CreateInstancaAdapter(_retInstance, this, isConst: true);
                }
            });
            // OnUIThread has already finished here, so Args is set and its subscribers can be told
            // that values were updated.
            Args.Broker.Publish(new ValueUpdatedEvent());
            this.ElementType = ElementType.Method;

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
            get => _isError;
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

        public IInstanceViewModel Return
        {
            get => _return;
            set
            {
                if (Equals(value, _return))
                {
                    return;
                }

                _return = value;
                NotifyOfPropertyChange(() => Return);
            }
        }


        /// <summary>
        /// Case-insensitive substring match on the method's name or title, so the filter "set"
        /// matches the title "Reset Counter"; an empty filter matches everything, and a null one
        /// makes IndexOf throw.
        /// </summary>
        public override bool Filter(string filterText)
        {
            return ((_method.Info.Name.IndexOf(filterText, StringComparison.InvariantCultureIgnoreCase) >= 0) || 
                    (_method.Info.Title.IndexOf(filterText, StringComparison.InvariantCultureIgnoreCase) >= 0));
        }


        public IInstanceViewModel Args
        {
            get => _args;
            set
            {
                if (Equals(value, _args))
                {
                    return;
                }

                _args = value;
                NotifyOfPropertyChange(() => Args);
            }
        }

        /// <summary>
        /// The result is copied into the existing return instance, so the return view model shows
        /// it without being rebuilt; any exception from the call passes up to
        /// InternalAcceptChanges.
        /// </summary>
        private async Task InternalCallMethod()
        {
            var res = await _method.Call(_argsInstance);
            _retInstance.copyFrom(res);
            this.HasChanges = false;
            this.Broker.Publish(new ValueUpdatedEvent());
        }

        protected override System.Collections.Generic.IEnumerable<IEventable> GetEventItems()
        {
            return new IInstanceViewModel[] {this.Return, Args};
        }

        public override void AcceptChanges()
        {
            // Returns at once, and the outcome is visible only through IsBusy, IsError and
            // ErrorMessage.
            Task.Factory.StartNew(InternalAcceptChanges, TaskCreationOptions.LongRunning);
        }

        private async void InternalAcceptChanges()
        {
            // A call that arrives while another is running is dropped, not queued.
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            try
            {
                await InternalCallMethod();
                IsError = false;
                ErrorMessage = null;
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

        public override void Update()
        {
            // Refreshing a method means calling it again with the current arguments.
            AcceptChanges();
        }

        public void ClearResult()
        {
            // Marks the result as unknown to subscribers without touching the stored return
            // instance.
            this.Broker.Publish(new SetToUnknownEvent());
            this.HasChanges = false;
        }
    }
}

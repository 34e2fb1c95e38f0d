/*
 * Keeps a group of child controls in sync with one value of type T, which is read from and written
 * to an IGspn1 device through the getter and setter delegates. A refresh click or Update() starts
 * UpdateAsync on a background task; it reads the value, stores it in Mode and passes it to every
 * child that implements IUpdatable<T>. Subclasses call WriteChange after an edit, and
 * WriteChangesAsync then reads a fresh value, hands it to each child's WriteChanges, sends it with
 * the setter, reads it back and refreshes the children. IsInternalChange blocks writes while
 * children are being filled, and the group is disabled while a request runs.
 */
using System;
using System.Linq;
using CommonKit;
using System.Threading.Tasks;
using System.Globalization;
using System.Reactive;
using Caliburn.Micro;
using Net.Services.Gspn1.Cuba;
using ElbeBex.View;

namespace ElbeBex.Mds
{
    /// <summary>
    /// Generic over the device value type T; subclasses supply the getter and setter pair through
    /// the protected constructor.
    /// </summary>
    public class BaseBeaconViewModel<T> : ControlsGroupViewModel
    {
        private readonly IGspn1 _gspn;
        private readonly Func<IGspn1, Task<T>> _getter;
        private readonly Func<IGspn1, T, Task> _setter;
        /// <summary>
        /// Last value read by UpdateAsync; GetDoubleValue and GetLongValue use it as the fallback
        /// when text does not parse.
        /// </summary>
        protected T Mode;
        /// <summary>
        /// Is 0 when no write is running and 1 while WriteChangesAsync holds it; it is changed only
        /// with Interlocked, so overlapping writes are dropped, not queued.
        /// </summary>
        private int _requestNotComplete = 0;
        /// <summary>
        /// True while children are being filled from device data, so their change callbacks do not
        /// reach a write through WriteChange.
        /// </summary>
        protected bool IsInternalChange;

        protected BaseBeaconViewModel(IGspn1 gen, Func<IGspn1, Task<T>> getter, Func<IGspn1, T, Task> setter)
        {
            _gspn = gen;
            _getter = getter;
            _setter = setter;
            // The refresh button has no caption; its click goes through OnUpdate, the same path as
            // Update().
            var refresh = new RefreshSwitchButtonViewModel { DisplayName = "" };
            ActivateItem(refresh);
            refresh.Button.OnClick.Subscribe(OnUpdate);
        }

        public override void Update()
        {
            OnUpdate(Unit.Default);
        }

        private async void WriteChangesAsync()
        {
            // Only the caller that swaps 0 to 1 continues; a call made while a write is in flight
            // returns at once.
            if (System.Threading.Interlocked.CompareExchange(ref _requestNotComplete, 1, 0) != 0)
            {
                return;
            }
            SetInProgress(true);
            try
            {
                // Starts from the device's current value rather than Mode, so the value passed to
                // the children reflects the latest device state.
                var mode = await _getter.Invoke(_gspn);
                foreach (var item in Items.Select(a => a as IUpdatable<T>).IgnoreNulls())
                {
                    item.WriteChanges(mode);
                }
                await _setter.Invoke(_gspn, mode);
                // Reads back after the write so the children show what the device holds after the
                // setter, not what was sent.
                mode = await _getter.Invoke(_gspn);
                UpdateItem(mode);
            }
            catch (Exception ex)
            {
                // A failure in the read, write or read-back shows a dialog; the finally block
                // still releases the guard and re-enables the group.
                IoC.Get<IWindowManager>().ShowError("Ошибка", "Ошибка при записи изменений", ex);
            }
            finally
            {
                System.Threading.Interlocked.Exchange(ref _requestNotComplete, 0);
                SetInProgress(false);
                IsInternalChange = false;
            }
        }

        private void SetInProgress(bool value)
        {
            // Disabled while a request runs and re-enabled in the finally blocks of both async
            // methods.
            IsEnabled = !value;
        }

        private void OnUpdate(Unit unit)
        {
            // The async void body returns at its first await, so the started task completes before
            // the device read does.
            Task.Factory.StartNew(UpdateAsync, TaskCreationOptions.LongRunning);
        }

        private async void UpdateAsync()
        {
            SetInProgress(true);
            // Set before the read so that child updates started by UpdateItem do not call back
            // into a write.
            IsInternalChange = true;
            try
            {
                Mode = await _getter.Invoke(_gspn);
                UpdateItem(Mode);
            }
            catch (Exception ex)
            {
                IoC.Get<IWindowManager>().ShowError("Ошибка", "Ошибка при обновлении данных", ex);
            }
            finally
            {
                SetInProgress(false);
                IsInternalChange = false;
            }
        }

        /// <summary>
        /// Subclasses call this when an editable child changes; it is ignored while children are
        /// being filled from device data.
        /// </summary>
        protected void WriteChange()
        {
            if (IsInternalChange)
            {
                return;
            }
            Task.Factory.StartNew(WriteChangesAsync, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Rounds to two decimals and formats with '.' whatever the system culture, e.g. 3.14159
        /// becomes "3.14".
        /// </summary>
        protected static string ToString(double value)
        {
            return Math.Round(value, 2).ToString(CultureInfo.InvariantCulture);
        }

        protected double GetDoubleValue(string value, Func<T, double> defaultGetter)
        {
            double res;
            // A new NumberFormatInfo is culture-invariant and NumberStyles.Any allows group
            // separators, so "1,234.5" parses as 1234.5; text that does not parse falls back to
            // the value from Mode.
            if (!Double.TryParse(value, NumberStyles.Any, new NumberFormatInfo(), out res))
            {
                return Math.Round(defaultGetter(Mode), 2);
            }
            return Math.Round(res, 2);
        }

        protected long GetLongValue(string value, Func<T, long> defaultGetter)
        {
            long res;
            // Falls back to the value from Mode when the text is not a whole number within the
            // range of long.
            if (!Int64.TryParse(value, NumberStyles.Any, new NumberFormatInfo(), out res))
            {
                return defaultGetter(Mode);
            }
            return res;
        }

        protected void UpdateItem(T value)
        {
            // Guards the loop so children refreshing their displays do not start a write through
            // WriteChange.
            IsInternalChange = true;
            foreach (var item in Items.Select(a => a as IUpdatable<T>).IgnoreNulls())
            {
                item.Update(value);
            }
            IsInternalChange = false;
        }
    }
}

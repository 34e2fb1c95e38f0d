/*
 * Edits one ARINC word to be sent and keeps it in sync with the device through the IMds driver.
 * The constructor builds controls for the word fields, a cyclic-send switch, a period box and a
 * Send button, then reads the word's current device state in the background. Word data is copied
 * into a single shared packet (_packet) before each send. The channel and period live directly in
 * that packet. While cyclic mode is on, each change is resent at once. _internalChanged marks
 * updates that come from the device read, so ApplyChanges does not echo them back. Driver calls
 * run on long-running tasks and disable the view while in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services;
using Net.Services.ASCD;
using Net.Services.Mds;
using NLog;
using ElbeBex.Mds.ManualMode;
using Unit = System.Reactive.Unit;
using Convert = System.Convert;
using Math = System.Math;

namespace ElbeBex.Mds.VOR.SendWords
{
    /// <summary>
    /// Also loads and stores its settings in an AscdConfiguration entry matched by word address.
    /// </summary>
    public abstract class WordBaseViewModel<T> : ControlsGroupViewModel,
        IUpdatable<EArincTypeSendEnum>,
        IUpdatable<EArincChannelEnum>,
        IUpdatable<ESourceIDEnum>,
        IUpdatable<AscdConfiguration>,
        IDisposable
        where T : UrbType
    {
        private readonly IMds _driver;
        protected readonly iDeviceLibrary Lib;
        private readonly CancellationTokenSource _cancel;

        private SliderViewModel<EArincTypeSendEnum> _sendType;
        private TextBoxViewModel<SArincWordCustomPacket> _period;
        /// <summary>
        /// True only while RefreshPacketAsync applies device state; ApplyChanges then skips
        /// sending, and Update passes the flag to the activate and deactivate methods.
        /// </summary>
        private bool _internalChanged = false;
        /// <summary> Измениения внутри класса - не пробрасывать события наружу </summary>
        private bool _isParentChange = true;

        /// <summary> Циклическая передача </summary>
        private bool _isCyclic;

        public bool IsCyclic
        {
            get { return _isCyclic; }
            set
            {
                if (value == _isCyclic) return;
                _isCyclic = value;
                NotifyOfPropertyChange(() => IsCyclic);
            }
        }

        protected WordBaseViewModel(IArincWord<T> word, IMds driver, iDeviceLibrary lib)
        {
            _cancel = new CancellationTokenSource();

            Word = word;
            // The address is shown in octal padded to three digits, so address 5 gives 005 and
            // address 8 gives 010.
            DisplayName = $"Слово {Convert.ToString(Word.Address, 8).PadLeft(3, '0')}";
            IsCyclic = false;

            // Any change to the word refreshes the field controls and, in cyclic mode, resends;
            // the subscription ends when Dispose cancels the token.
            Word.OnWordChanged
                .Subscribe(_ =>
                {
                    UpdateItems(Word);
                    ApplyChanges();
                }, _cancel.Token);

            _driver = driver;
            Lib = lib;

            Init();
        }

        /// <summary>
        /// Returns without change when no entry has this word's address. Otherwise it copies
        /// channel, period and data, then tells the device to start or stop cyclic sending.
        /// </summary>
        public void ApplaySettings(AscdConfiguration config)
        {
            var find = config.WordsSettings.FirstOrDefault(a => a.Address == Word.Address);

            if (find == null) return;

            _packet.Param.Channel = find.ArincChannel;
            _packet.Param.Period = find.Period;
            Word.Data = find.Data;

            LoadWordToPacket();

            _period.Update(_packet);

            // False is passed as isInternal, so the driver is always called here, even when the
            // mode is unchanged.
            if (find.ArincTypeSend == EArincTypeSendEnum.Cyclic)
                Task.Factory.StartNew(() => ActivateCyclicSending(false), TaskCreationOptions.LongRunning);
            else
                Task.Factory.StartNew(() => DeactivateCyclicalSending(false), TaskCreationOptions.LongRunning);
        }

        protected abstract IEnumerable<IScreen> GetWordFields();

        private void Init()
        {
            // The packet starts as a stopped single send on channel 1 until RefreshPacketAsync
            // reads the device state.
            _packet = new SArincWordCustomPacket(Lib)
            {
                TypeSend = EArincTypeSendEnum.Single,
                Param = {Send = ESendEnum.Stop}
            };
            _packet.Param.Channel = EArincChannelEnum.Ch1;

            foreach (var field in GetWordFields())
                ActivateItem(field);
            

            _sendType = new SliderViewModel<EArincTypeSendEnum>(
                a => "Циклическая отправка",
                a => a == EArincTypeSendEnum.Cyclic);

            // Turning _isParentChange off for the duration of the call makes Update bubble a
            // SendTypeChangedEvent, so switch changes made by the user are reported up to the
            // parent.
            _sendType.OnSwitchChanged.Subscribe(a =>
            {
                _isParentChange = false;
                Update(a ? EArincTypeSendEnum.Cyclic : EArincTypeSendEnum.Single);
                _isParentChange = true;
            }, _cancel.Token);

            var apply = new SwitchButtonViewModel {DisplayName = null};

            apply.Button.DisplayName = "Отправить";
            // Clicking Send transmits the current packet once, regardless of cyclic mode.
            apply.Button.OnClick
                .Select(_ => Unit.Default)
                .Subscribe(_ => { Task.Factory.StartNew(SendCurrentPacket, TaskCreationOptions.LongRunning); },
                    _cancel.Token);

            // Commas are accepted as decimal points and the value is rounded, so 12,6 becomes 13;
            // text that does not parse leaves Period unchanged.
            _period = new TextBoxViewModel<SArincWordCustomPacket>(
                a => a.Param.PeriodItemProxyType().Title + ", мс",
                a => a.Param.Period.ToString(),
                (per, a) =>
                {
                    double res;
                    if (!GetDoubleValue(per, out res)) return;
                    a.Param.Period = (long)Math.Round(res);
                });

            _period.OnChanged.Subscribe(_ =>
            {
                var prev = _packet.Param.Period;
                // Updating right after writing puts the stored period back into the box, so
                // invalid text is replaced by the last good value.
                _period.WriteChanges(_packet);
                _period.Update(_packet);
                if (prev != _packet.Param.Period)
                    Task.Factory.StartNew(ApplyChanges, TaskCreationOptions.LongRunning);
            }, _cancel.Token);

            ActivateItem(_sendType);
            ActivateItem(_period);
            ActivateItem(apply);


            //Инициализация

            LoadWordToPacket();

            //Обновляем информацию о слове
            UpdateItems(Word);
            // After these initial updates, the device's current state for the word is fetched in
            // the background.
            _sendType.Update(_packet.TypeSend);
            _period.Update(_packet);


            //Запускаем процесс получения информации о слове
            Task.Factory.StartNew(RefreshPacketAsync, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Returns null when the driver throws, which RefreshPacketAsync treats as "nothing to
        /// apply".
        /// </summary>
        private async Task<SArincWordCustomPacket> GetWordPacket(int address)
        {
            SArincWordCustomPacket packet = null;

            try { packet = await _driver.ReceiveCustomArincWord(address); }
            catch (Exception)
            {
                // ignored
            }

            return packet;
        }

        /// <summary>
        /// Applies the device's channel, period, send mode and word data in that order, then
        /// reloads the packet. Cyclic mode is taken only when the packet is both Cyclic and Start.
        /// </summary>
        private async Task RefreshPacketAsync()
        {
            SetInProgress(true);
            _internalChanged = true;

            try
            {
                var pack = await GetWordPacket(Word.Address);
                if (pack != null)
                {
                    Update(pack.Param.Channel);
                    UpdatePeriod(pack.Param.Period);

                    if (pack.TypeSend == EArincTypeSendEnum.Cyclic && pack.Param.Send == ESendEnum.Start)
                        Update(EArincTypeSendEnum.Cyclic);
                    else
                        Update(EArincTypeSendEnum.Single);

                    Word.CopyFrom(pack.Word);

                    // Any source other than UPA, UVS or MB is replaced by UPA.
                    if (Word.SourceId != ESourceIDEnum.UPA &&
                        Word.SourceId != ESourceIDEnum.UVS &&
                        Word.SourceId != ESourceIDEnum.MB)
                        Word.SourceId = ESourceIDEnum.UPA;

                    LoadWordToPacket();
                }
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                SetInProgress(false);
                _internalChanged = false;
            }
        }

        /// <summary>
        /// Items are matched by the compile-time type argument, so UpdateItems(Word) reaches
        /// IUpdatable&lt;IArincWord&lt;T&gt;&gt; fields and UpdateItems(_packet) reaches the period
        /// box.
        /// </summary>
        private void UpdateItems<TUpdatable>(TUpdatable value)
        {
            foreach (var item in Items.Select(a => a as IUpdatable<TUpdatable>).IgnoreNulls())
            {
                item.Update(value);
            }
        }

        #region Reaction

        /// <summary>
        /// Same mode returns at once. Otherwise the device switch runs on a background task, so the
        /// items refreshed here may still see the old mode until that task finishes.
        /// </summary>
        public void Update(EArincTypeSendEnum value)
        {
            if (_packet.TypeSend == value)
                return;

            switch (value)
            {
                case EArincTypeSendEnum.Single:
                    Task.Factory.StartNew(() => DeactivateCyclicalSending(_internalChanged), TaskCreationOptions.LongRunning);
                    break;
                case EArincTypeSendEnum.Cyclic:
                    Task.Factory.StartNew(() => ActivateCyclicSending(_internalChanged), TaskCreationOptions.LongRunning);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(value), value, null);
            }

            UpdateItems(_packet.TypeSend);

            // Only changes coming from the cyclic switch bubble an event, because that handler
            // alone sets _isParentChange to false.
            if (!_isParentChange)
                this.Buble(new SendTypeChangedEvent(value));
        }

        public void Update(EArincChannelEnum value)
        {
            if (_packet.Param.Channel == value)
                return;

            _packet.Param.Channel = value;
            ApplyChanges();
        }

        public void Update(ESourceIDEnum value)
        {
            if (Word.SourceId == value) return;
            Word.SourceId = value;
            ApplyChanges();
        }

        /// <summary>
        /// Refreshes the period box as well, since the new period comes from outside it.
        /// </summary>
        private void UpdatePeriod(long period)
        {
            if (_packet.Param.Period == period) return;

            _packet.Param.Period = period;
            UpdateItems(_packet);
            ApplyChanges();
        }

        /// <summary>
        /// Lets derived field controls commit their edits into Word, re-read the normalised values,
        /// then push the word to the packet and device.
        /// </summary>
        protected void UpdateWordFields()
        {
            foreach (var item in Items.Select(a => a as IUpdatable<IArincWord<T>>).IgnoreNulls())
            {
                item.WriteChanges(Word);
                item.Update(Word);
            }

            ApplyChanges();
        }

        private void ApplyChanges()
        {
            LoadWordToPacket();

            // A single-mode word is only stored here; it is sent when the user presses Send.
            if (_packet.TypeSend == EArincTypeSendEnum.Cyclic && !_internalChanged)
                Task.Factory.StartNew(SendCurrentPacket, TaskCreationOptions.LongRunning);
        }

        #region Unused

        public void WriteChanges(EArincTypeSendEnum value)
        {
        }

        public void WriteChanges(EArincChannelEnum value)
        {
        }

        public void WriteChanges(ESourceIDEnum value)
        {
        }

        #endregion

        #endregion

        #region Work with ASCD

        /// <summary>
        /// Stopping is done by sending the packet as Cyclic with Send set to Stop; only afterwards
        /// is the local mode switched to Single.
        /// </summary>
        private async void DeactivateCyclicalSending(bool isInternal = false)
        {
            SetInProgress(true);

            var sendType = _packet.TypeSend;

            try
            {
                if (!isInternal)
                {
                    _packet.TypeSend = EArincTypeSendEnum.Cyclic;
                    _packet.Param.Send = ESendEnum.Stop;
                    await _driver.SendCustomArincWords(a => a.Packet.GetInstance().copyFrom(_packet.GetInstance()));
                }

                _packet.TypeSend = EArincTypeSendEnum.Single;
                IsCyclic = false;

                UpdateItems(_packet.TypeSend);
            }
            catch (Exception)
            {
                // On failure the previous mode is restored, and the Send state is rebuilt from it:
                // Single gives Stop, anything else gives Start.
                _packet.TypeSend = sendType;
                _packet.Param.Send = sendType == EArincTypeSendEnum.Single ? ESendEnum.Stop : ESendEnum.Start;
                UpdateItems(_packet.TypeSend);
            }
            finally
            {
                SetInProgress(false);
            }
        }

        /// <summary>
        /// The packet is marked cyclic and started before the send. If the send throws, the previous
        /// mode and Send state are restored.
        /// </summary>
        private async void ActivateCyclicSending(bool isInternal = false)
        {
            SetInProgress(true);

            var sendType = _packet.TypeSend;

            try
            {
                _packet.TypeSend = EArincTypeSendEnum.Cyclic;
                _packet.Param.Send = ESendEnum.Start;

                // With isInternal set, the driver is not called and only the local state and
                // controls change to Cyclic.
                if (!isInternal)
                    await _driver.SendCustomArincWords(a => a.Packet.GetInstance().copyFrom(_packet.GetInstance()));

                IsCyclic = true;
                UpdateItems(_packet.TypeSend);
            }
            catch (Exception)
            {
                _packet.TypeSend = sendType;
                _packet.Param.Send = sendType == EArincTypeSendEnum.Single ? ESendEnum.Stop : ESendEnum.Start;
                UpdateItems(_packet.TypeSend);
            }
            finally
            {
                SetInProgress(false);
            }
        }

        /// <summary>
        /// An exception from the driver is caught here so it does not escape the async void method.
        /// The finally block still re-enables the view.
        /// </summary>
        private async void SendCurrentPacket()
        {
            SetInProgress(true);

            try
            {
                // The word is reloaded first so the latest field values go out even when the Send
                // button triggers the call.
                LoadWordToPacket();
                await _driver.SendCustomArincWords(a => a.Packet.GetInstance().copyFrom(_packet.GetInstance()));
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                SetInProgress(false);
            }
        }

        #endregion

        #region Tools

        private SArincWordCustomPacket _packet;
        protected IArincWord<T> Word;

        /// <summary>
        /// Only address and data are copied; channel, period and send mode are edited in _packet
        /// directly.
        /// </summary>
        private void LoadWordToPacket()
        {
            _packet.Word.Address = Word.Address;
            _packet.Word.Data = Word.Data;
        }

        /// <summary>
        /// Disables the whole group; it is reset in each finally block, so the view is re-enabled
        /// once an operation ends.
        /// </summary>
        private void SetInProgress(bool value)
        {
            IsEnabled = !value;
        }

        protected bool GetDoubleValue(string str, out double result)
        {
            // Both separators are read as decimal points, so 1,5 parses as 1.5, and with
            // NumberStyles.Any, 1,000 parses as 1.
            str = str.Replace(',', '.');
            double res;

            if (!double.TryParse(str, System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture, out res))
            {
                result = 0;
                return false;
            }

            result = res;
            return true;
        }

        /// <summary>
        /// Returns the rounded magnitude, so 3,7 gives 4 and -2.5 rounds to even as -2, giving 2;
        /// unparsable text yields 0 and false.
        /// </summary>
        protected bool GetLongValue(string str, out long result)
        {
            double res;
            if (!GetDoubleValue(str, out res))
            {
                result = 0;
                return false;
            }

            result = (long)Math.Abs(Math.Round(res));
            return true;
        }

        #endregion


        #region Конфигуратор

        public void Update(AscdConfiguration value)
        {
            ApplaySettings(value);
        }

        /// <summary>
        /// Overwrites the entry for this word's address, or appends a new one when none exists,
        /// with the packet's channel, send mode and period and the word's data.
        /// </summary>
        public void WriteChanges(AscdConfiguration value)
        {
            var withUpdate = true;
            var config = value.WordsSettings.FirstOrDefault(a => a.Address == Word.Address);

            if (config == null)
            {
                config = new AscdConfiguration.WordSettingsType
                {
                    Address = Word.Address
                };
                withUpdate = false;
            }

            config.ArincChannel = _packet.Param.Channel;
            config.ArincTypeSend = _packet.TypeSend;
            // The long period is cast to int to fit the settings field.
            config.Period = (int) _packet.Param.Period;
            config.Data = Word.Data;

            if (!withUpdate)
                value.WordsSettings.Add(config);
        }

        #endregion


        /// <summary>
        /// Cancelling the token ends every subscription registered with it in the constructor and
        /// Init.
        /// </summary>
        public void Dispose()
        {
            _cancel.Cancel(false);
            _cancel?.Dispose();
            
        }

    }
}

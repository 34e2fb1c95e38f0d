/*
 * Exposes five combo boxes for setting and showing the generator, ILS and VOR commutation of a
 * device reached through an IAscd driver. The constructor fills the lists from the commutation
 * enums, leaving out Single_RF. Init must run next: it follows the connected-block value, starts
 * three samplers that read the device periodically, and turns each user selection into a write on
 * a background task. Reads reach the device only after Init and while Activate is in effect;
 * otherwise they report ILS. ConnectedBlockUpdate decides which combos are visible for the block
 * currently attached.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using CommonKit;
using Net.Services.ASCD;
using Net.Services.Mds;
using ElbeBex.View;
using Screen = Caliburn.Micro.Screen;

namespace ElbeBex.Mds.ManualMode {
    public class CommutationViewModel : ControlsGroupViewModel, IActivatable {
        /// <summary>
        /// Last value received from BlocksConnected; the oscilloscope label lambdas read it each
        /// time they run, so labels follow block changes.
        /// </summary>
        private EConnectedBlocksEnum _connectedBlock;
        /// <summary>
        /// Zero when idle, one while a VOR write is running; changed only through Interlocked and
        /// used only by WriteVorCommAsync, so a VOR selection made during a pending VOR write is
        /// dropped.
        /// </summary>
        private int _requestNotComplete;
        /// <summary>
        /// Set by Activate and cleared by Deactivate; while false the read callbacks skip the
        /// device.
        /// </summary>
        private bool _isPolling;
        /// <summary>
        /// Becomes true as the last step of Init; the writers and readers do nothing with the
        /// device before that.
        /// </summary>
        private bool _isInit;
        private IAscd _driver;
        private readonly IWindowManager _windowManager;
        /// <summary>
        /// Full generator list, shown when an Rtpa, IlsSC or MarkerSC block is connected; _ilsGen
        /// and _vorGen are narrower lists shown instead for Ils and Vor blocks.
        /// </summary>
        private readonly ComboBoxViewModel<EGeneratorCommutationEnum> _gen;
        private readonly ComboBoxViewModel<EGeneratorCommutationEnum> _ilsGen;
        private readonly ComboBoxViewModel<EGeneratorCommutationEnum> _vorGen;
        private readonly ComboBoxViewModel<EIlsCommutationEnum> _ils;
        private readonly ComboBoxViewModel<EVorCommutationEnum> _vor;
        private readonly TimeSpan _period = TimeSpan.FromMilliseconds(1000);

        public CommutationViewModel(IWindowManager windowManager) {
            DisplayName = "Коммутация";

            _windowManager = windowManager;

            // Materialised with ToArray, so _gen, _ilsGen and _vorGen share the same item objects
            // rather than each getting new ones.
            var gens = Enum.GetValues(typeof (EGeneratorCommutationEnum)).Cast<EGeneratorCommutationEnum>()
                .Where(a => a != EGeneratorCommutationEnum.Single_RF)
                .Select(a => new ComboBoxItemViewModel
                {
                    DisplayName = Net.Services.Mds.MdsHelper.GetDisplayName(a),
                    Tag = a
                }).ToArray();
            _gen = new ComboBoxViewModel<EGeneratorCommutationEnum>(_ => "Генератор", a => (int)a, null)
            {
                LeftColumnGridWidth = new GridLength(1, GridUnitType.Star),
                RightColumnGridWidth = new GridLength(160)
            };
            ActivateItem(_gen);
            _gen.Items.AddRange(gens);
            // Starts on ILS; FirstOrDefault gives null if that value is not in the list.
            _gen.SelectedItem = _gen.Items.FirstOrDefault(a => (EGeneratorCommutationEnum)a.Tag == EGeneratorCommutationEnum.ILS);
            _gen.IsVisible = true;

            _ilsGen = new ComboBoxViewModel<EGeneratorCommutationEnum>(_ => "Генератор", a => (int)a, null)
            {
                LeftColumnGridWidth = new GridLength(1, GridUnitType.Star),
                RightColumnGridWidth = new GridLength(160)
            };
            ActivateItem(_ilsGen);
            // Tags are compared as ints, keeping ILS, ILS_UHF and ILS_VHF.
            _ilsGen.Items.AddRange(gens
                .Where(
                    a =>
                        (int) a.Tag == (int) EGeneratorCommutationEnum.ILS ||
                        (int) a.Tag == (int) EGeneratorCommutationEnum.ILS_UHF ||
                        (int) a.Tag == (int) EGeneratorCommutationEnum.ILS_VHF));
            _ilsGen.SelectedItem =
                _ilsGen.Items.FirstOrDefault(a => (EGeneratorCommutationEnum)a.Tag == EGeneratorCommutationEnum.ILS);
            _ilsGen.IsVisible = false;

            _vorGen = new ComboBoxViewModel<EGeneratorCommutationEnum>(_ => "Генератор", a => (int)a, null)
            {
                LeftColumnGridWidth = new GridLength(1, GridUnitType.Star),
                RightColumnGridWidth = new GridLength(160)
            };
            ActivateItem(_vorGen);
            // Keeps ILS plus the two VOR generator modes VOR_AM and VOR_FM.
            _vorGen.Items.AddRange(gens
                .Where(
                    a =>
                        (int) a.Tag == (int) EGeneratorCommutationEnum.ILS ||
                        (int) a.Tag == (int) EGeneratorCommutationEnum.VOR_AM ||
                        (int) a.Tag == (int) EGeneratorCommutationEnum.VOR_FM));
            _vorGen.SelectedItem =
                _vorGen.Items.FirstOrDefault(a => (EGeneratorCommutationEnum)a.Tag == EGeneratorCommutationEnum.ILS);
            _vorGen.IsVisible = false;

            var ilses = Enum.GetValues(typeof (EIlsCommutationEnum)).Cast<EIlsCommutationEnum>()
                .Where(a => a != EIlsCommutationEnum.Single_RF)
                .Select(a => new ComboBoxItemViewModel
                {
                    DisplayName = Net.Services.Mds.MdsHelper.GetDisplayName(a),
                    Tag = a
                });

            // The label drops the ILS suffix when an Ils block is connected, giving "Осциллограф"
            // there and "Осциллограф ILS" for every other block.
            _ils = new ComboBoxViewModel<EIlsCommutationEnum>(
                _ => _connectedBlock == EConnectedBlocksEnum.Ils ? "Осциллограф" : "Осциллограф ILS",
                a => (int) a, null)
            {
                LeftColumnGridWidth = new GridLength(1, GridUnitType.Star),
                RightColumnGridWidth = new GridLength(160)
            };
            ActivateItem(_ils);
            _ils.Items.AddRange(ilses);
            _ils.IsVisible = true;

            var vors = Enum.GetValues(typeof (EVorCommutationEnum)).Cast<EVorCommutationEnum>()
                .Where(a => a != EVorCommutationEnum.Single_RF)
                .Select(a => new ComboBoxItemViewModel
                {
                    DisplayName = Net.Services.Mds.MdsHelper.GetDisplayName(a),
                    Tag = a
                });
            // Same pattern as _ils: the plain label is used only when a Vor block is connected.
            _vor = new ComboBoxViewModel<EVorCommutationEnum>(
                _ => _connectedBlock == EConnectedBlocksEnum.Vor ? "Осциллограф" : "Осциллограф VOR",
                a => (int) a, null)
            {
                LeftColumnGridWidth = new GridLength(1, GridUnitType.Star),
                RightColumnGridWidth = new GridLength(160)
            };
            ActivateItem(_vor);
            _vor.Items.AddRange(vors);
            _vor.IsVisible = true;
        }

        /// <summary>
        /// Call once, after construction; cancelling the token ends every subscription made here
        /// and disposes the three samplers.
        /// </summary>
        public void Init(IAscd driver, CancellationToken cancel) {
            _driver = driver;
            _driver.BlocksConnected.Subscribe(ConnectedBlockUpdate, cancel);

            // The generator sampler gets 500 ms as its first time span, while the ILS and VOR
            // samplers get _period for both.
            var genSampler = new CallbackSampler<EGeneratorCommutationEnum>(TimeSpan.FromMilliseconds(500), _period, UpdateGenComm);
            cancel.Register(() => genSampler?.Dispose());
            genSampler.Subscribe(OnUpdateGenComm, cancel);

            var ilsCommSampler = new CallbackSampler<EIlsCommutationEnum>(_period, _period, UpdateIlsComm);
            cancel.Register(() => ilsCommSampler?.Dispose());
            ilsCommSampler.Subscribe(OnUpdateIlsComm, cancel);

            var vorCommSampler = new CallbackSampler<EVorCommutationEnum>(_period, _period, UpdateVorComm);
            cancel.Register(() => vorCommSampler?.Dispose());
            vorCommSampler.Subscribe(OnUpdateVorComm, cancel);

            // Null selections and null tags are filtered out. Each remaining value starts a
            // LongRunning task that calls an async void writer, and the writer catches and reports
            // its own driver errors.
            _gen.OnSelected.Where(a => a?.Tag != null)
                .Select(a => (EGeneratorCommutationEnum) a.Tag)
                .Subscribe(_ => Task.Factory.StartNew(() => WriteGenCommAsync(_), TaskCreationOptions.LongRunning),
                    cancel);

            _ilsGen.OnSelected.Where(a => a?.Tag != null)
                .Select(a => (EGeneratorCommutationEnum) a.Tag)
                .Subscribe(_ => Task.Factory.StartNew(() => WriteGenCommAsync(_), TaskCreationOptions.LongRunning),
                    cancel);

            _vorGen.OnSelected.Where(a => a?.Tag != null)
                .Select(a => (EGeneratorCommutationEnum)a.Tag)
                .Subscribe(_ => Task.Factory.StartNew(() => WriteGenCommAsync(_), TaskCreationOptions.LongRunning),
                    cancel);

            _ils.OnSelected.Where(a => a?.Tag != null)
                .Select(a => (EIlsCommutationEnum) a.Tag)
                .Subscribe(_ => Task.Factory.StartNew(() => WriteIlsCommAsync(_), TaskCreationOptions.LongRunning),
                    cancel);

            _vor.OnSelected.Where(a => a?.Tag != null)
                .Select(a => (EVorCommutationEnum) a.Tag)
                .Subscribe(_ => Task.Factory.StartNew(() => WriteVorCommAsync(_), TaskCreationOptions.LongRunning),
                    cancel);


            // Applies the current block right away so visibility is correct before _isInit turns
            // true; if the selection made inside ConnectedBlockUpdate raises OnSelected, the
            // writer sees _isInit false and writes nothing.
            ConnectedBlockUpdate(driver.BlocksConnected.Value);
            _isInit = true;
        }

        /// <summary>
        /// The CompareExchange succeeds only when the flag was 0, so just one VOR write runs at a
        /// time. Before Init the combo is put back to ILS and the flag is released without calling
        /// the device.
        /// </summary>
        private async void WriteVorCommAsync(EVorCommutationEnum value) {
            if (Interlocked.CompareExchange(ref _requestNotComplete, 1, 0) != 0) {
                return;
            }

            if (!_isInit) {
                _vor.Update(EVorCommutationEnum.ILS);
                Interlocked.Exchange(ref _requestNotComplete, 0);
                return;
            }

            // Keeps the user from choosing again during the write; the finally block clears the
            // flag and re-enables the combo whether the call succeeds or throws.
            _vor.IsEnabled = false;

            try {
                await _driver.Driver.SetVorCommutation(value).ConfigureAwait(false);
            } catch (Exception e) {
                _windowManager.ShowError("Ошибка", "Ошибка при управлении", e);
            } finally {
                Interlocked.Exchange(ref _requestNotComplete, 0);
                _vor.IsEnabled = true;
            }
        }

        /// <summary>
        /// Same steps as the VOR writer without the in-flight flag; before Init it resets the
        /// display to ILS.
        /// </summary>
        private async void WriteIlsCommAsync(EIlsCommutationEnum value) {
            if (!_isInit) {
                _ils.Update(EIlsCommutationEnum.ILS);
                return;
            }

            _ils.IsEnabled = false;

            try {
                await _driver.Driver.SetIlsCommutation(value).ConfigureAwait(false);
            } catch (Exception e) {
                _windowManager.ShowError("Ошибка", "Ошибка при установки ILS коммутации", e);
            } finally {
                _ils.IsEnabled = true;
            }
        }

        /// <summary>
        /// All three generator combos are disabled because they all set the same device
        /// commutation.
        /// </summary>
        private async void WriteGenCommAsync(EGeneratorCommutationEnum value) {
            if (!_isInit) {
                _gen.Update(EGeneratorCommutationEnum.ILS);
                return;
            }

            _gen.IsEnabled = false;
            _ilsGen.IsEnabled = false;
            _vorGen.IsEnabled = false;

            try {
                await _driver.Driver.SetGeneratorCommutation(value).ConfigureAwait(false);
            } catch (Exception e) {
                _windowManager.ShowError("Ошибка", "Ошибка при установки коммутации генератора", e);
            } finally {
                _gen.IsEnabled = true;
                _ilsGen.IsEnabled = true;
                _vorGen.IsEnabled = true;
            }
        }

        /// <summary>
        /// Failed samples are ignored, so the combo keeps showing its last good value.
        /// </summary>
        private void OnUpdateVorComm(Sample<EVorCommutationEnum> sample) {
            if (sample.IsError) {
                return;
            }

            _vor.Update(sample.Value);
        }

        private void OnUpdateIlsComm(Sample<EIlsCommutationEnum> sample) {
            if (sample.IsError) {
                return;
            }

            _ils.Update(sample.Value);
        }

        /// <summary>
        /// One generator reading updates all three generator combos, so whichever one is visible
        /// matches the device.
        /// </summary>
        private void OnUpdateGenComm(Sample<EGeneratorCommutationEnum> sample) {
            if (sample.IsError) {
                return;
            }

            _gen.Update(sample.Value);
            _ilsGen.Update(sample.Value);
            _vorGen.Update(sample.Value);
        }

        /// <summary>
        /// When not activated or before Init, a completed ILS result is returned without touching
        /// the device, and the sampler then shows ILS.
        /// </summary>
        private Task<EVorCommutationEnum> UpdateVorComm() {
            if (!_isPolling || !_isInit) {
                return Task.FromResult(EVorCommutationEnum.ILS);
            }

            return _driver.Driver.GetVorCommutation();
        }

        private Task<EIlsCommutationEnum> UpdateIlsComm() {
            if (!_isPolling || !_isInit) {
                return Task.FromResult(EIlsCommutationEnum.ILS);
            }

            return _driver.Driver.GetIlsCommutation();
        }

        private Task<EGeneratorCommutationEnum> UpdateGenComm() {
            if (!_isPolling || !_isInit) {
                return Task.FromResult(EGeneratorCommutationEnum.ILS);
            }

            return _driver.Driver.GetGeneratorCommutation();
        }

        /// <summary>
        /// Block to visibility mapping: Rtpa, IlsSC and MarkerSC show both oscilloscope combos and
        /// the full generator list; Ils and Vor show only their own oscilloscope combo and
        /// generator subset. Any other block value throws ArgumentOutOfRangeException.
        /// </summary>
        private void ConnectedBlockUpdate(EConnectedBlocksEnum value) {
            _connectedBlock = value;
            switch (_connectedBlock) {
                case EConnectedBlocksEnum.Rtpa:
                case EConnectedBlocksEnum.IlsSC:
                case EConnectedBlocksEnum.MarkerSC:
                    _ils.IsVisible = true;
                    _vor.IsVisible = true;
                    _gen.IsVisible = true;
                    _ilsGen.IsVisible = false;
                    _vorGen.IsVisible = false;
                    break;
                case EConnectedBlocksEnum.Ils:
                    _ils.IsVisible = true;
                    _vor.IsVisible = false;
                    _gen.IsVisible = false;
                    _ilsGen.IsVisible = true;
                    _vorGen.IsVisible = false;
                    // Enum.GetValues orders by value, so this picks whichever of ILS, ILS_UHF and
                    // ILS_VHF has the lowest value.
                    _ilsGen.SelectedItem = _ilsGen.Items.FirstOrDefault();
                    break;
                case EConnectedBlocksEnum.Vor:
                    _ils.IsVisible = false;
                    _vor.IsVisible = true;
                    _gen.IsVisible = false;
                    _ilsGen.IsVisible = false;
                    _vorGen.IsVisible = true;
                    // Likewise picks the lowest-valued of ILS, VOR_AM and VOR_FM.
                    _vorGen.SelectedItem = _vorGen.Items.FirstOrDefault();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Enables device reads for the samplers; Deactivate turns them off again without stopping
        /// the samplers.
        /// </summary>
        public void Activate() {
            _isPolling = true;
        }

        public void Deactivate() {
            _isPolling = false;
        }
    }

    /// <summary>
    /// Adds nothing to ToggleSwitchButtonView.
    /// </summary>
    public class ControlPanelView : ToggleSwitchButtonView { }
}

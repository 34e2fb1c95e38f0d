/*
 * Widget that shows and edits a VOR output selector block read from the device. A sampler polls
 * the block every second while the widget is visible, and each successful sample refreshes every
 * child control unless a write is running. Three combo boxes and two switches are built from
 * getter and setter lambdas, and any user change signals a shared subject. Each signal starts a
 * background write that reads the current block, lets every child apply its value, and sends the
 * result back. Children stay disabled during the write, and a request made while another write
 * runs is dropped.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using Net.Services;
using Net.Services.ASCD;
using Net.Services.Mds;
using ElbeBex.View;
using UrbType = Net.Services.UrbType;

namespace ElbeBex.Mds
{
	public sealed class VorOutputSelectorViewModel : WidgetWithBlockTypeUpdateViewModel
	{
		#region Поля
		private readonly IMds _mds;
		/// <summary>
		/// The latest block value: it starts as a locally built instance and is replaced by each
		/// successful sample.
		/// </summary>
		private BVorOutputSelector _writeValue;
		private readonly TimeSpan _period = TimeSpan.FromSeconds(1);
		private readonly Subject<Unit> _writeRequested = new Subject<Unit>();
		/// <summary>
		/// 0 when idle and 1 while a write runs; it is swapped atomically so only one write runs at
		/// a time.
		/// </summary>
		private int _requestNotComplete;
		#endregion
		
		#region Конструктор

		public VorOutputSelectorViewModel(IMds mds, IUddbNetService svc)
		{
			Width = 4;

			_mds = mds;
			// The sampler calls Update after one second and then every second; it is disposed when
			// Cancel fires.
			var sampler = new CallbackSampler<BVorOutputSelector>(_period, _period, Update);
			Cancel.Register(() => sampler?.Dispose());
			sampler
				.Where(_ => !_isInProgress)
				.Subscribe(OnUpdate, Cancel);

			DisplayName = "Входные дискретные сигналы VOR";

			_writeValue = new BVorOutputSelector(svc);

			// Items come from the bitfield's associated enum: each element's title becomes the
			// text and its numeric value becomes the tag.
			var chanalInputs = InstanceAdapter.GetBitfieldKeyValue(_writeValue.InputSelectionGetInstance()).Select(a => new ComboBoxItemViewModel { DisplayName = a.Value, Tag = a.Key });
			var channalCombo = new ComboBoxViewModel<BVorOutputSelector>(
				d => "Выбор входа",
				d => (int) d.InputSelection,
				(inp, a) => { a.InputSelection = (EInputSelectionEnum) inp; });
			channalCombo.Items.AddRange(chanalInputs);

			// A selection carries no value into the subject; the write later asks every child to
			// apply its own state.
			channalCombo.OnSelected.Select(_ => Unit.Default)
				.Subscribe(_writeRequested, Cancel);


			ActivateItem(channalCombo);


			var runInputs = InstanceAdapter.GetBitfieldKeyValue(_writeValue.KitGetInstance()).Select(a => new ComboBoxItemViewModel { DisplayName = a.Value, Tag = a.Key });
			var runCombo = new ComboBoxViewModel<BVorOutputSelector>(
				d => d.KitItemProxyType().Title,
				d => (int)d.Kit,
				(val, src) =>{ src.Kit = (EKitOutputEnum)val; });
			runCombo.Items.AddRange(runInputs);

			runCombo.OnSelected.Select(_ => Unit.Default)
				.Subscribe(_writeRequested, Cancel);


			ActivateItem(runCombo);

			var settingsInputs = InstanceAdapter.GetBitfieldKeyValue(_writeValue.RpmSensitivityGetInstance()).Select(a => new ComboBoxItemViewModel { DisplayName = a.Value, Tag = a.Key });
			var settingsCombo = new ComboBoxViewModel<BVorOutputSelector>(
				d => d.RpmSensitivityItemProxyType().Title,
				d => (int)d.RpmSensitivity,
				(inp, a) => { a.RpmSensitivity = (ERpmSensitivityEnum)inp; });
			settingsCombo.Items.AddRange(settingsInputs);

			settingsCombo.OnSelected.Select(_ => Unit.Default)
				.Subscribe(_writeRequested, Cancel);


			ActivateItem(settingsCombo);

			// The switch is on when RpmBan equals На_основе_оборотов; turning it off writes
			// Запрет_по_священию.
			var slider = new SliderViewModel<BVorOutputSelector>(
				d => d.RpmBanItemProxyType().Title,
				d => d.RpmBan == ERpmBanEnum.На_основе_оборотов,
				(val, a) => { a.RpmBan = val ? ERpmBanEnum.На_основе_оборотов : ERpmBanEnum.Запрет_по_священию;});
			slider.OnSwitchChanged.Select(_ => Unit.Default)
				.Subscribe(_writeRequested, Cancel);

			ActivateItem(slider);

			var sliderControl = new SliderViewModel<BVorOutputSelector>(
				d => d.ControlItemProxyType().Title,
				d => d.Control == EControlEnum.Контроль_по_приемнику_1,
				(val, src) => { src.Control = val ? EControlEnum.Контроль_по_приемнику_1 : EControlEnum.Контроль_по_приемнику_2;});
			sliderControl.OnSwitchChanged.Select(_ => Unit.Default)
				.Subscribe(_writeRequested, Cancel);
			ActivateItem(sliderControl);

			// Children are filled once from the locally built block, so they show values before
			// the first sample arrives.
			foreach (var item in Items.Cast<IUpdatable<BVorOutputSelector>>())
			{
				item.Update(_writeValue);
			}

			_writeRequested.Subscribe(_ => Task.Factory.StartNew(WriteChangesAsync, TaskCreationOptions.LongRunning));

		}
		#endregion
		
		#region Methods

		private async void WriteChangesAsync()
		{
			// A request that arrives while a write is running is dropped, not queued.
			if (Interlocked.CompareExchange(ref _requestNotComplete, 1, 0) != 0 )
			{
				return;
			}
			SetInProgress(true);
			try
			{
				// The current values are read first, so fields that no child edits keep their
				// device state.
				var values = await _mds.GetVorOutputSelector().ConfigureAwait(false);
				foreach (var item in Items.Select(a => a as IUpdatable<BVorOutputSelector>).IgnoreNulls())
				{
					item.WriteChanges(values);
				}

				// The set callback copies every field of the edited block into the instance the
				// service supplies.
				await _mds.SetVorOutputSelector(a => { ((UrbType)a).GetInstance().copyFrom(((UrbType) values).GetInstance()) ; }).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				// Any failure while reading, applying or writing shows an error dialog; the
				// finally block still clears the flag and enables the controls again.
				WindowsManagerExtentions.ShowError(IoC.Get<IWindowManager>(), "Ошибка", "Ошибка при управлении", ex);
			}
			finally
			{
				Interlocked.Exchange(ref _requestNotComplete, 0);
				SetInProgress(false);
			}
		}

		private bool _isInProgress;

		/// <summary>
		/// This method also sets the flag the sampler filter reads; the cast throws if a child does
		/// not implement ICanDisable.
		/// </summary>
		private void SetInProgress(bool value)
		{
			_isInProgress = value;
			foreach (ICanDisable item in Items.Cast<ICanDisable>())
			{
				item.IsEnabled = !value;
			}
		}

		private void OnUpdate(Sample<BVorOutputSelector> sample)
		{
			// Errors and null values, such as the null that Update returns while the widget is
			// hidden, leave the controls and the stored block unchanged.
			if (!sample.IsError && sample.Value != null)
			{
				_writeValue = sample.Value;
				foreach (var item in Items.Cast<IUpdatable<BVorOutputSelector>>())
				{
					item.Update(sample.Value);
				}
			}
		}

		private Task<BVorOutputSelector> Update()
		{
			// A hidden widget skips the device read and returns a completed null result, which
			// OnUpdate ignores.
			if (IsVisible)
			{
				return _mds.GetVorOutputSelector();
			}
			return Task.FromResult<BVorOutputSelector>(null);
		}

		protected override void IsForThisBlock(EConnectedBlocksEnum value)
		{
			// The widget is visible only when the connected block is ВОР, and this also gates
			// polling in Update.
			IsVisible = value == EConnectedBlocksEnum.ВОР;
		}

		#endregion
	}
}

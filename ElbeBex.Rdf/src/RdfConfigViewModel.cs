/*
 * RdfConfigViewModel reads the direction-finder configuration from IRdfDriver into channel view
 * models and tracks user edits through HasChanges. Save writes the edits back and then reloads
 * from the device. It also exports device properties to a text file, prints, and opens the
 * self-control, correction-table and upload dialogs. UploadFileViewModel clears or uploads a
 * correction table through IRdfFileUpload and records each action with the tracer before running
 * it. EnvironmentViewModel observes ComplexStatus values and maps the environment flags onto six
 * text state items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Tormeno.Net;
using Tormeno.Net.Desc;
using MahApps.Metro.Controls.Dialogs;
using Net.Services;
using Net.Services.Rdf;
using Net.Services.Trace;
using NLog;
using ElbeBex.Core;
using ElbeBex.Core.Extentions;
using ElbeBex.DeviceBrowser;
using ElbeBex.UrbNet;
using DeviceInfo = ElbeBex.UrbNet.DeviceInfo;
using ElbeBex.View;
using TaskEx = Net.Services.TaskEx;

namespace ElbeBex.Rdf
{
	/// <summary>
	/// Under the MEF NonShared policy, each import receives its own instance.
	/// </summary>
	[System.ComponentModel.Composition.Export]
	[System.ComponentModel.Composition.PartCreationPolicy(
		System.ComponentModel.Composition.CreationPolicy.NonShared)]
	public class RdfConfigViewModel : Conductor<RdfChannelConfigViewModel>.Collection.OneActive,
		IDisposable
	{
		private IRdfDriver _driver;
		private DeviceInfo _device;
		private readonly IUrbHost _host;
		private readonly IAuthService _auth;
		private bool _isDisposed;
		/// <summary>
		/// Blocks a second Update from starting while one runs. While set, it also stops the
		/// PelengNumber setter from marking loaded values as user changes.
		/// </summary>
		private bool _updateInPorcess;
		private int _pelengNumber;
		private bool _hasChanges;
		private bool _saveInProgress;
		private bool _canUploadFile;
		private readonly TormenoTracer _consoleTracer;
		private bool _isVisible;
		private bool _isRoot;
		private bool _exportParamInProcess;
		private bool _canAddChannel = true;

		/// <summary>
		/// Update and UpdateUploadState run on the thread pool without being awaited, so Items and
		/// CanUploadFile fill in after construction. IsRoot is a case-insensitive comparison with
		/// "root" and is recomputed whenever the auth service reports a user change.
		/// </summary>
		public RdfConfigViewModel(IRdfDriver driver, DeviceInfo device, IUrbHost host, IAuthService auth)
		{
            _consoleTracer = TracerFactory.GetTracerTormeno(host);
			_driver = driver;
			_device = device;
			_host = host;
			_auth = auth;
			Task.Factory.StartNew(Update);
			Task.Factory.StartNew(UpdateUploadState);
			IsRoot = auth.CurrentUser.UserName.Equals("root", StringComparison.InvariantCultureIgnoreCase);
			IsVisible = true;
			auth.OnUserChanged.Subscribe(d => IsRoot = d.UserName.Equals("root", StringComparison.InvariantCultureIgnoreCase));
		}

		public bool IsRoot
		{
			get { return _isRoot; }
			set
			{
				if (value == _isRoot) return;
				_isRoot = value;
				NotifyOfPropertyChange(() => IsRoot);
			}
		}

		public void ExportParam()
		{
			Task.Factory.StartNew(ExportParamAsync, TaskCreationOptions.LongRunning);
		}

		/// <summary>
		/// Writes one block per interface in ImplementIfc: a header with the interface name between
		/// separator lines, then a blank line, the name and the rendered value for each property.
		/// Interfaces without properties are skipped. A FailException during Init skips only that
		/// interface, and one during a read skips only that property. Any other exception ends the
		/// export and shows an error.
		/// </summary>
		private async Task ExportParamAsync()
		{
			try
			{
				ExportParamInProcess = true;
				// The suggested file name joins UrbName, SN, "_Properties_" and the current
				// culture's short date.
				var filename =
					IoC.Get<IWindowManager>().ShowSaveFileDialog(
						 "",
						 "*.txt",
						 "Текстовый документ (.txt)|*.txt", null,
						 _device.UrbName + "_" + _device.SN + "_Properties_" + DateTime.Now.ToShortDateString());
				// An empty result means the dialog was cancelled. The flag is cleared here and
				// again in finally.
				if (string.IsNullOrEmpty(filename))
				{
					ExportParamInProcess = false;
					return;
				}
				using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(filename))
				{
					foreach (string d in _device.ImplementIfc)
					{
						// A new urb object is created for each interface and initialised with the
						// device path and that interface name.
						var urb = UrbNetHelper.GetUrb(UrbNetService.Instance);
						try
						{
							await urb.Init(_device.VirtualPath, d);
							if (urb.Properties.Any())

							{
								await outputFile.WriteLineAsync("=================================");
								await outputFile.WriteLineAsync(d);
								await outputFile.WriteLineAsync("=================================");
							}
							else
								continue;
							foreach (var property in urb.Properties)
							{
								try
								{
									var dt = await urb.Property(property).Read();
									var propStrValue = dt.render();
									await outputFile.WriteLineAsync();
									await outputFile.WriteLineAsync(property);
									await outputFile.WriteLineAsync(propStrValue);
								}
								catch (FailException)
								{
								}
							}

							await outputFile.WriteLineAsync();
							await outputFile.WriteLineAsync();
						}
						catch (FailException)
						{
						}
					}
				}
			}
			catch (Exception ex)
			{
				IoC.Get<IWindowManager>().ShowError("Ошибка", "Ошибка, при чтении параметров", ex);
			}
			finally
			{
				ExportParamInProcess = false;
			}
		}

		public bool ExportParamInProcess
		{
			get { return _exportParamInProcess; }
			set
			{
				if (value == _exportParamInProcess) return;
				_exportParamInProcess = value;
				NotifyOfPropertyChange(() => ExportParamInProcess);
			}
		}

		public bool IsVisible
		{
			get { return _isVisible; }
			set
			{
				if (value == _isVisible) return;
				_isVisible = value;
				NotifyOfPropertyChange(() => IsVisible);
			}
		}

		public async void Print()
		{
			try
			{
				var path = IoC.Get<IWindowManager>().ShowSaveFileDialog("Файл карты контрольных режимов",
					"*.docx", "Word документ (.docx)|*.docx", null, null);
				// A blank path means the user cancelled, so no document is created. Failures from
				// CreateAct are caught below because the method is async void.
				if (!path.IsNullOrWhiteSpace())
				{
					await RdfPrintHelper.CreateAct(_driver, RdfUrbNetHelper.GetRdfExport(UrbNetService.Instance), path);
				}
			}
			catch (Exception ex)
			{
				IoC.Get<IWindowManager>().ShowError("Ошибка при печати карты контрольных режимов", ex.Message, ex);
			}
		}

		public void SelfControl()
		{
			var wnd = new SelfControlWindowViewModel(_driver);
			IoC.Get<IWindowManager>().ShowDialog(wnd);
		}

		/// <summary>
		/// When the host supports a calibration data source for this device, a table window is
		/// opened and initialised with the path and Vid. Otherwise the correction-table file upload
		/// dialog is shown instead.
		/// </summary>
		public async void CorrTable()
		{
			try
			{
				bool isSupportTableData =
					await CalibTableHelper.IsSupportCalibrationDataSource(_host, _device.VirtualPath);
				if (isSupportTableData)
				{
					var wnd = IoC.Get<CalTableWindowViewModel>();
					await wnd.Init(_device.VirtualPath, _device.Vid);
					IoC.Get<IWindowManager>().ShowWindow(wnd);
				}
				else
				{
					UploadFile();
				}
			}
			catch (Exception ex)
			{
				IoC.Get<IWindowManager>().ShowError("Ошибка", ex.Message, ex);
			}
		}
		
		public async Task Update()
		{
			// Returns at once after Dispose or while another Update is running. The one-second
			// sleep blocks the calling thread before the read.
			if (_isDisposed) return;
			if (UpdateInPorcess) return;

			try
			{
				UpdateInPorcess = true;
				Thread.Sleep(1000);
				var config = await _driver.ReadConfig();
				PelengNumber = config.PelengatorNumber;
				// Loaded items are marked neither new nor changed before they are matched to the
				// device channels.
				foreach (var item in Items)
				{
					item.IsNew = false;
					item.HasChanges = false;
				}
				// Items are removed from the front or appended until the count equals the channel
				// count, and then item i takes channel i. Example: 5 items and 3 channels drop the
				// first two items, and the remaining three receive channels 0 to 2.
				while (config.Channels.Count < Items.Count)
					Items.Remove(Items.First());
				while (config.Channels.Count > Items.Count)
					Items.Add(new RdfChannelConfigViewModel {IsNew = false, HasChanges = false});
				for (int i = 0; i < Items.Count; i++)
				{
					Items[i].Update(config.Channels[i]);
				}
				// Loaded state counts as unchanged. Adding stays possible while fewer than 16
				// channels exist.
				HasChanges = false;
				CanAddChannel = Items.Count < 16;
			}
			catch (Exception ex)
			{
				IoC.Get<IWindowManager>()
					.ShowError("Ошибка обновления параметров", "Ошибка обновления параметров пеленгатора", ex);
			}
			finally
			{
				UpdateInPorcess = false;
			}
		}

		public int PelengNumber
		{
			get { return _pelengNumber; }
			set
			{
				if (value == _pelengNumber) return;
				_pelengNumber = value;
				// Only edits made outside Update mark the configuration as changed.
				if (!UpdateInPorcess)
					HasChanges = true;
				NotifyOfPropertyChange(() => PelengNumber);
			}
		}

		public async void Save()
		{
			// Ignored after Dispose or while a save is in progress.
			if (_isDisposed) return;
			if (SaveInProgress) return;
			try
			{
				SaveInProgress = true;
				var newVal = new RdfConfig {PelengatorNumber = PelengNumber};
				// The channel list is cleared, then each item fills a new channel in Items order,
				// so the written order matches the display.
				newVal.Channels.Clear();
				for (var i = 0; i < Items.Count; i++)
				{
					var channel = new RdfConfigChannel();
					Items[i].Fill(channel);
					newVal.Channels.Add(channel);
				}

                // The trace records the user name and device path before the write is attempted.
                await _consoleTracer.Rdf734UpdateChannelConfig(
                AuthServiceHelper.GetUserName(this._auth),
                this._device.VirtualPath);
                
				await _driver.WriteConfig(newVal);
			}
			catch (FailException e)
			{
				// The read-only passport-mode failure gets its own message; every other
				// FailException is reported with the general write error before the reload.
				if (e.ResultCode.getAsOuroborosCode() == eURBResultCode.UrbResult_PasportOnlyReadMode_Error)
				{
					IoC.Get<IWindowManager>().ShowError(
						"Ошибка записи параметров",
						"В данном режиме работы запись параметров невозможна", e);
				}
				else
				{
					IoC.Get<IWindowManager>()
						.ShowError("Ошибка записи параметров", "Ошибка записи параметров пеленгатора", e);
				}
			}
			catch (Exception ex)
			{
				IoC.Get<IWindowManager>()
					.ShowError("Ошибка записи параметров", "Ошибка записи параметров пеленгатора", ex);
			}
			finally
			{
				SaveInProgress = false;
			}
			// Runs after success and after failure alike, so the view always shows what the device
			// reports after a save.
			await Update();
		}

		public bool CanAddChannel
		{
			get { return _canAddChannel; }
			set
			{
				if (value.Equals(_canAddChannel)) return;
				_canAddChannel = value;
				NotifyOfPropertyChange(() => CanAddChannel);
			}
		}


		public void AddChannel()
		{
			if (Items.Count > 16)
				return;
			var number = GetNotExistNumber();
			var brush = GetNotExistBrush();
			// ActivateItem adds the new item to Items. It gets the lowest free number and the
			// first unused brush.
			ActivateItem(new RdfChannelConfigViewModel {IsNew = true, ChannelNumber = number, SelectedBrush = brush});
			HasChanges = true;
			CanAddChannel = Items.Count < 16;
		}

		private KeyValuePair<string, System.Windows.Media.Brush> GetNotExistBrush()
		{
			// Only brush keys that are not null count as taken. If every available brush is used,
			// the result is the default pair with a null key and brush.
			var all = Items.Where(d => d.SelectedBrush.Key != null).Select(d => d.SelectedBrush.Key);
			var hs = new HashSet<string>(all);
			return RdfAppConfig.AvalableBrushes.Where(d => !hs.Contains(d.Key)).FirstOrDefault();
		}

		private int GetNotExistNumber()
		{
			var exist = Items.Select(d => d.ChannelNumber).ToArray();
			// Existing numbers 1, 2 and 4 give 3. If all sixteen are taken, FirstOrDefault returns
			// 0.
			return Enumerable.Range(1, 16).FirstOrDefault(d => !exist.Contains(d));
		}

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

		public bool UpdateInPorcess
		{
			get { return _updateInPorcess; }
			set
			{
				if (value.Equals(_updateInPorcess)) return;
				_updateInPorcess = value;
				NotifyOfPropertyChange(() => UpdateInPorcess);
			}
		}

		public bool SaveInProgress
		{
			get { return _saveInProgress; }
			set
			{
				if (value.Equals(_saveInProgress)) return;
				_saveInProgress = value;
				NotifyOfPropertyChange(() => SaveInProgress);
			}
		}

		public void RemoveItem(RdfChannelConfigViewModel vm)
		{
			// Deactivating with close set to true removes the item from Items. The count check
			// below then sees the reduced number.
			DeactivateItem(vm, true);
			HasChanges = true;
			CanAddChannel = Items.Count < 16;
		}

		private async Task UpdateUploadState()
		{
			var ifc = await _driver.GetFileUploadIfc();
			// Upload is offered only when the driver returns an upload interface.
			CanUploadFile = ifc != null;
		}

		public bool CanUploadFile
		{
			get { return _canUploadFile; }
			set
			{
				if (value.Equals(_canUploadFile)) return;
				_canUploadFile = value;
				NotifyOfPropertyChange(() => CanUploadFile);
			}
		}

		public async void UploadFile()
		{
			// The upload interface is fetched again on each call and handed to a modal dialog.
			var ifc = await _driver.GetFileUploadIfc();
			var wnd = new UploadFileViewModel(ifc, _host, _auth);
			IoC.Get<IWindowManager>().ShowDialog(wnd);
		}

		public void Dispose()
		{
			// The flag set here makes later Update and Save calls return immediately.
			_driver = null;
			_isDisposed = true;
		}
	}



	public class UploadFileViewModel : Screen
	{
		private readonly IRdfFileUpload _driver;
		private readonly IAuthService _auth;
		private bool _isProcessing;
		private string _message;
		private bool _isError;
		private readonly TormenoTracer _trace;

		public UploadFileViewModel(IRdfFileUpload driver, IUrbHost host, IAuthService auth)
		{
			_trace = TracerFactory.GetTracerTormeno(host);
			_driver = driver;
			_auth = auth;
			DisplayName = RS.UploadFileViewModel_UploadFileViewModel_DisplayName;
		}

		/// <summary>
		/// The clear is traced with the user name and device path before ResetData runs.
		/// IsProcessing is reset in finally whether the clear succeeds or fails.
		/// </summary>
		public async void Clear()
		{
			IsProcessing = true;
			IsError = false;
			try
			{
				Message = RS.UploadFileViewModel_Clear_Message;
                await _trace.Rdf734CorrectionTableClear(
                    AuthServiceHelper.GetUserName(_auth),
                    _driver.VirtualPath);
				await _driver.ResetData();
				Message = RS.UploadFileViewModel_Clear_ClearComplete;
			}
			catch (Exception ex)
			{
				IoC.Get<IWindowManager>().ShowError("Ошибка", ex.Message, ex);
				IsError = true;
			}
			finally
			{
				IsProcessing = false;
			}
		}

		public async void SelectFile()
		{
			Message = RS.UploadFileViewModel_SelectFile_Caption;
			var filename =
				IoC.Get<IWindowManager>().ShowOpenFileDialog(RS.UploadFileViewModel_SelectFile_SelectFile);
			// A cancelled or blank selection returns here, before IsProcessing or IsError change.
			if (string.IsNullOrWhiteSpace(filename))
			{
				Message = RS.UploadFileViewModel_SelectFile_FileNotSelected;
				return;
			}
			Message = RS.UploadFileViewModel_SelectFile_FileName + filename;

			IsProcessing = true;
			IsError = false;
			try
			{
				var data = System.IO.File.ReadAllLines(filename);
                await _trace.Rdf734UploadCorrectionTableFromFile(
                    AuthServiceHelper.GetUserName(_auth),
                    _driver.VirtualPath,
                    filename);
				// The progress callback replaces Message with each report's text until the upload
				// finishes.
				await _driver.UploadData(data, d => { Message = d.Message; });
				Message = RS.UploadFileViewModel_SelectFile_UploadComplete;
			}
			catch (Exception ex)
			{
				IoC.Get<IWindowManager>()
					.ShowError(RS.UploadFileViewModel_SelectFile_ErrorCaption, ex.Message, ex);
				// On failure, Message keeps the exception text so the dialog still shows it after
				// the error box closes.
				Message = ex.Message;
				IsError = true;
			}
			finally
			{
				IsProcessing = false;
			}
		}

		public string Message
		{
			get { return _message; }
			set
			{
				if (value == _message) return;
				_message = value;
				NotifyOfPropertyChange(() => Message);
			}
		}

		public bool IsProcessing
		{
			get { return _isProcessing; }
			set
			{
				if (value.Equals(_isProcessing)) return;
				_isProcessing = value;
				NotifyOfPropertyChange(() => IsProcessing);
			}
		}

		public bool IsError
		{
			get { return _isError; }
			set
			{
				if (value.Equals(_isError)) return;
				_isError = value;
				NotifyOfPropertyChange(() => IsError);
			}
		}
	}

	public class EnvironmentViewModel : Conductor<IScreen>.Collection.AllActive, IDisposable, IObserver<ComplexStatus>
	{
		private bool _isVisible;

		public EnvironmentViewModel()
		{

			// AcFail1 refers to the item created first and AcFail2 to the second one. Items appear
			// in the order they are activated.
			var acFail2 = new TextStateViewModel
			{
				DisplayName = "Резервная сеть"
			};
			AcFail1 = acFail2;
			ActivateItem(acFail2);
			var acFail = new TextStateViewModel
			{
				DisplayName = "Основная сеть"
			};
			AcFail2 = acFail;
			ActivateItem(acFail);
			var temperature = new TextStateViewModel
			{
				DisplayName = "Температура"
			};
			Temperature = temperature;
			ActivateItem(temperature);
			var smokeSensor = new TextStateViewModel
			{
				DisplayName = "Извещатель пожарный"
			};
			SmokeSensor = smokeSensor;
			ActivateItem(smokeSensor);
			var movementSensor = new TextStateViewModel
			{
				DisplayName = "Извещатель охранный"
			};
			MovementSensor = movementSensor;
			ActivateItem(movementSensor);
			var lightBarrier = new TextStateViewModel
			{
				DisplayName = "Светоограждение"
			};
			LightBarrier = lightBarrier;
			ActivateItem(lightBarrier);
			// All six items show Unknown until the first valid status arrives.
			SetAllStateToUnknown();
			IsVisible = true;
		}

		public TextStateViewModel AcFail2 { get; set; }
		public TextStateViewModel Temperature { get; set; }
		public TextStateViewModel SmokeSensor { get; set; }
		public TextStateViewModel MovementSensor { get; set; }
		public TextStateViewModel LightBarrier { get; set; }
		public TextStateViewModel AcFail1 { get; set; }

		public bool IsVisible
		{
			get { return _isVisible; }
			set
			{
				if (value == _isVisible) return;
				_isVisible = value;
				NotifyOfPropertyChange(() => IsVisible);
			}
		}

		private void SetAllStateToUnknown()
		{
			AcFail1.SetToUnknown();
			Temperature.SetToUnknown();
			LightBarrier.SetToUnknown();
			MovementSensor.SetToUnknown();
			SmokeSensor.SetToUnknown();
			AcFail2.SetToUnknown();
		}

		protected override void OnDeactivate(bool close)
		{
			// Closing resets every state to Unknown through Dispose.
			if (close)
			{
				Dispose();
			}
			base.OnDeactivate(close);
		}

		public void Dispose()
		{
			SetAllStateToUnknown();
		}

		public void OnNext(ComplexStatus value)
		{
			// A status that is invalid, or whose environment part is invalid, hides the panel and
			// resets every item to Unknown.
			if (!value.IsValid || !value.Environment.IsValid)
			{
				SetAllStateToUnknown();
				IsVisible = false;
				return;
			}
			IsVisible = true;
			var rdfEnvironment = value.Environment;
			// Temperature is always shown as Normal, with the raw value as text.
			Temperature.State = RdfStateEnum.Normal;
			Temperature.ValueText = rdfEnvironment.Temperature.ToString();

			AcFail1.ValueText = rdfEnvironment.AcFail1 ? "Авария" : "Норма";
			AcFail1.State = rdfEnvironment.AcFail1 ? RdfStateEnum.Error : RdfStateEnum.Normal;

			AcFail2.ValueText = rdfEnvironment.AcFail2 ? "Авария" : "Норма";
			AcFail2.State = rdfEnvironment.AcFail2 ? RdfStateEnum.Error : RdfStateEnum.Normal;

			SmokeSensor.ValueText = rdfEnvironment.SmokeSensor ? "Пожар" : "Норма";
			SmokeSensor.State = rdfEnvironment.SmokeSensor ? RdfStateEnum.Error : RdfStateEnum.Normal;

			MovementSensor.ValueText = rdfEnvironment.MovementSensor ? "Проникновение" : "Норма";
			MovementSensor.State = rdfEnvironment.MovementSensor ? RdfStateEnum.Error : RdfStateEnum.Normal;

			// The text combines the enable and failure flags, but only the failure flag sets the
			// state. Example: enabled and not failed gives "Вкл., норма" with state Normal.
			LightBarrier.ValueText = (rdfEnvironment.LightBarrierEnable ? "Вкл., " : "Выкл., ") +
			                         (rdfEnvironment.LightBarrierFailed ? "авария" : "норма");
			LightBarrier.State = rdfEnvironment.LightBarrierFailed ? RdfStateEnum.Error : RdfStateEnum.Normal;
		}

		/// <summary>
		/// Errors leave every item at its last state.
		/// </summary>
		public void OnError(Exception error)
		{
		}

		public void OnCompleted()
		{
			// When the stream completes, every item returns to Unknown.
			Dispose();
		}
	}
}

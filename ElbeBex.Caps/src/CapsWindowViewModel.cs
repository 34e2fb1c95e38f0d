/*
 * Window view model that lists a device's keys as CapsItemViewModel rows, grouped by group name
 * and filtered by availability. The list is rebuilt on a background task at construction and again
 * whenever the auth service reports a user change. The permission decides whether private keys
 * appear. Each rebuild reads every item's value in turn, then refreshes the view filter on the UI
 * thread. Values can be exported into an xlsx template. On close, both the subscription and the
 * device are disposed.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using Caliburn.Micro;
using ElbeBex.Caps.Properties;
using ElbeBex.Core;
using ElbeBex.UrbNet;
using Net.Services.Caps;
using Net.Services.Utils;
using Microsoft.Win32;

namespace ElbeBex.Caps
{
    [Export(typeof(CapsWindowViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
	public class CapsWindowViewModel : Caliburn.Micro.Screen, IDisposable
	{
	    private readonly ICaps _drv;
	    private readonly IAuthService _auth;
	    private readonly IDisposable _subscribe;
	    private bool _isLoaded;
	    /// <summary>
	    /// Set to 1 with Interlocked during a rebuild. A call that arrives during a rebuild, such
	    /// as a user change during the initial load, returns without rebuilding.
	    /// </summary>
	    private int _isUpdateInProgressFlag;
        private string _subjectName;
        private bool _isNotLoaded = true;

        public IObservableCollection<CapsItemViewModel> Items { get; } = new BindableCollection<CapsItemViewModel>();

        public CapsWindowViewModel(ICaps drv, IAuthService auth)
		{
			_drv = drv;
	        _auth = auth;
	        DisplayName = RS.CapsLink_CapsLink_Info;
            _subscribe = auth.OnUserChanged.Subscribe(_ =>
	        {
	            UpdateList();
            });

	        Task.Factory.StartNew(UpdateList, TaskCreationOptions.LongRunning);
        }

	    /// <summary>
	    /// Runs on the calling thread, either the long-running start task or the OnUserChanged
	    /// callback, and blocks on the device-name lookup. Users holding the permission see all
	    /// keys; other users see keys without IsPrivate. New items are created on each rebuild, so
	    /// earlier unlocks and passwords are dropped. UpdateAsync then reads all values before the
	    /// flag is cleared.
	    /// </summary>
	    private void UpdateList()
	    {
	        if (Interlocked.CompareExchange(ref _isUpdateInProgressFlag, 1, 0) != 0) return;
	        try
	        {
                SubjectName = UrbNetServiceHelper.GetDeviceFullName(UrbNetService.Instance, _drv.DevicePath).Result;
	            IsNotLoaded = true;
	            Items.Clear();
	            if (_auth.Accept(SecureCapsVisiblePermission.ID))
	            {
	                Items.AddRange(_drv.GetAvalableKeys().Select((e, i) => new CapsItemViewModel(e, _drv)));
	            }
	            else
	            {
	                Items.AddRange(_drv.GetAvalableKeys().Where(e => !e.IsPrivate).Select((e, i) => new CapsItemViewModel(e, _drv)));
                }
	            UpdateAsync();
	        }
	        finally
	        {
	            Interlocked.Exchange(ref _isUpdateInProgressFlag, 0);
	            // Also sets IsLoaded to true through the paired setters.
	            IsNotLoaded = false;
	        }
	    }

        public string SubjectName
	    {
	        get { return _subjectName; }
	        set
	        {
	            if (value == _subjectName) return;
	            _subjectName = value;
	            NotifyOfPropertyChange(() => SubjectName);
	        }
	    }

	    /// <summary>
	    /// Hides items whose IsAvalable is false and groups the rows by GroupDisplayName in the
	    /// default collection view.
	    /// </summary>
	    protected override void OnViewAttached(object view, object context)
	    {
	        base.OnViewAttached(view, context);
	        var view1 = CollectionViewSource.GetDefaultView(Items);
	        view1.Filter = o => ((CapsItemViewModel)o).IsAvalable;
            view1.GroupDescriptions.Add(new PropertyGroupDescription(nameof(CapsItemViewModel.GroupDisplayName)));
        }

	    public bool IsLoaded
	    {
	        get { return _isLoaded; }
	        set
	        {
	            if (value == _isLoaded) return;
	            _isLoaded = value;
	            NotifyOfPropertyChange(() => IsLoaded);
	            // IsLoaded and IsNotLoaded set each other. The chain stops when a setter sees an
	            // equal value: IsNotLoaded=false sets IsLoaded=true, which sets IsNotLoaded=false,
	            // and that call returns.
	            IsNotLoaded = !value;
	        }
	    }

        public bool IsNotLoaded
        {
            get { return _isNotLoaded; }
            set
            {
                if (value == _isNotLoaded) return;
                _isNotLoaded = value;
                NotifyOfPropertyChange(() => IsNotLoaded);
                IsLoaded = !value;
            }
        }

        public void Update()
		{
			// Moved to a long-running task because UpdateAsync blocks while it waits on every
			// item.
			Task.Factory.StartNew(UpdateAsync, TaskCreationOptions.LongRunning);
		}

		/// <summary>
		/// Runs synchronously, waiting for each item's Update in turn. Assigning the filter again
		/// makes the view re-evaluate IsAvalable, which Update may have changed, for example after
		/// AccessDenied.
		/// </summary>
		public void UpdateAsync()
		{
			foreach (var item in Items)
			{
				item.Update().Wait();
			}
		    Execute.OnUIThread(() =>
		    {
                CollectionViewSource.GetDefaultView(Items).Filter = o => ((CapsItemViewModel) o).IsAvalable;
            });
        }

        public void SaveToFile()
        {
            Task.Factory.StartNew(SaveTo, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Builds the template from the embedded bytes and writes each item's Value under its Name
        /// on the sheet, with null written as an empty string. Caliburn's Execute.OnUIThread runs
        /// the dialog on the UI thread and waits for it, so dialogResult is set before it is read.
        /// The saved file is then opened through the shell.
        /// </summary>
        private void SaveTo()
        {
            XlsxTemplate template;
            using (var capsTemplate = new MemoryStream(Resources.CapsTemplate))
            {
                template = new XlsxTemplate(capsTemplate);
            }

            foreach (var item in Items)
            {
                template.Tag(RS.CapsWindowViewModel_SheetName, item.Name, item.Value ?? string.Empty);
            }

            var dialog = new SaveFileDialog();
            dialog.Title = RS.CapsWindowViewModel_SaveToFile;
            dialog.FileName = "DeviceInfo";
            dialog.DefaultExt = ".xlsx";
            dialog.Filter = "Exel document (.xlsx)|*.xlsx";

            // Show save file dialog box
            bool? dialogResult = null;
            Execute.OnUIThread(() => dialogResult = dialog.ShowDialog());
            string result = null;
            // Process save file dialog box results
            if (dialogResult != null && dialogResult == true)
            {
                result = dialog.FileName;
            }

            // A cancelled or closed dialog leaves result null, and nothing is written.
            if (result == null) return;
            template.Save(result);
            template.Dispose();
            Process.Start(new ProcessStartInfo(result) { UseShellExecute = true });
        }


        protected override void OnDeactivate(bool close)
	    {
	        base.OnDeactivate(close);
	        // Only a real close disposes; a plain deactivation keeps the device and subscription.
	        if (close)
	        {
	            Dispose();
	        }
	    }

        /// <summary>
        /// Stops listening for user changes and disposes the ICaps handed over by CapsLink.
        /// </summary>
        public void Dispose()
        {
            _subscribe?.Dispose();
            _drv?.Dispose();
        }
    }
}

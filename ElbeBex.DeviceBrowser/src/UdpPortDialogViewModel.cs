/*
 * Backs a dialog for entering a local and a remote UDP address and port, and offers a list of
 * network computer names gathered in the background. The constructor fills in the local host name
 * and queues a scan on the thread pool, and RefreshDevices queues another one. Each scan runs the
 * directory query off the UI thread and marshals every change to IsRefreshing and RemoteAdressList
 * back to the UI thread. SayOk and SayCancel close the screen with a true or false result.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using Caliburn.Micro;
using NLog;

namespace ElbeBex.DeviceBrowser
{
    /// <summary>
    /// Интерактивное представление о настроке UDP порта
    /// </summary>
    public class UdpPortDialogViewModel: Screen
    {
        private readonly Dispatcher _currentDispatcher;
        /// <summary>
        /// логгер
        /// </summary>
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Определяет в прогрессе ли поиск устройств
        /// </summary>
        private bool _isRefreshing;

        /// <summary>
        /// Конструктор
        /// </summary>
        public UdpPortDialogViewModel()
        {
            // The flag is raised here so the view shows a scan in progress before the queued work
            // item first runs.
            IsRefreshing = true;
            // Host name lookup can throw; if it does, LocalAddress stays null and the dialog still
            // opens with the failure logged.
            try
            {
                LocalAddress = NetworkUtils.CurrentHostName;
            }
            catch (Exception e)
            {
                _logger.Warn(e,"Could't get local host name for UDP port");
            }
            _currentDispatcher = Dispatcher.CurrentDispatcher;
            // The collection must exist before the scan is queued, because the worker clears and
            // fills it.
            RemoteAdressList = new BindableCollection<string>();
            // Queued rather than run inline, so the constructor returns at once and the slow
            // directory enumeration never blocks the UI thread.
            ThreadPool.QueueUserWorkItem(GetRemoteAdressAsync);
        }

        private bool _isRoot;

        public bool IsRoot
        {
            get => _isRoot;
            set
            {
                if (value == _isRoot) return;
                _isRoot = value;
                NotifyOfPropertyChange(() => IsRoot);
            }
        }

        private bool _isRawMode;

        public bool IsRawMode
        {
            get => _isRawMode;
            set
            {
                if (value == _isRawMode) return;
                _isRawMode = value;
                NotifyOfPropertyChange(() => IsRawMode);
            }
        }

        /// <summary>
        /// Получить в другом потоке все устройста
        /// </summary>
        /// <param name="state"></param>
        private void GetRemoteAdressAsync(object state)
        {
            try
            {
                // Set again because a manual refresh reaches here with the flag already cleared by
                // the previous scan.
                Execute.OnUIThread(() => { IsRefreshing = true; });
                // Runs on the pool thread; any exception from the directory query is handled by
                // the catch below.
                var result = NetworkUtils.ListNetworkComputers();
                Execute.OnUIThread(() =>
                {
                    // Clearing before AddRange replaces the list rather than appending to it, so
                    // if two scans overlap the list holds the result of whichever finishes last.
                    RemoteAdressList.Clear();
                    RemoteAdressList.AddRange(result);
                    IsRefreshing = false;
                });
            }
            catch (Exception e)
            {
                // On failure the list is emptied as well, so names from an earlier scan are no
                // longer offered, and the busy flag is cleared so the view leaves its progress
                // state.
                Execute.OnUIThread(() =>
                {
                    RemoteAdressList.Clear();
                    IsRefreshing = false;
                });
                // Logging happens on the pool thread; only the bound state is marshalled to the UI
                // thread.
                _logger.Warn(e, "Could't get remote adress in local netf for UDP port settings");
            }
        }



        /// <summary>
        /// Название диалога
        /// </summary>
        public override string DisplayName { get => Properties.Resources.UdpPortDialogViewModel_DisplayName_Header; set => base.DisplayName = value; }
        /// <summary>
        /// Определяет в прогрессе ли поиск устройств
        /// </summary>
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                // There is no equality check, so every assignment raises PropertyChanged even when
                // the value is unchanged.
                _isRefreshing = value;
                NotifyOfPropertyChange(() => IsRefreshing);
            }
        }

        #region UDP Adress

        /// <summary>
        /// Локальный адрес
        /// </summary>
        private string _localAddress;

        /// <summary>
        /// Локальный адрес
        /// </summary>
        public string LocalAddress
        {
            get => _localAddress;
            set
            {
                // Like the other address and port setters below, this one notifies on every
                // assignment, whether or not the value changed.
                _localAddress = value;
                NotifyOfPropertyChange(() => LocalAddress);
            }
        }

        /// <summary>
        /// Локальный порт
        /// </summary>
        private int _localPort;

        /// <summary>
        /// Локальный порт
        /// </summary>
        public int LocalPort
        {
            get => _localPort;
            set
            {
                _localPort = value;
                NotifyOfPropertyChange(() => LocalPort);
            }
        }

        /// <summary>
        /// Удаленный адрес
        /// </summary>
        private string _remoteAddress;

        /// <summary>
        /// Удаленный адрес
        /// </summary>
        public string RemoteAddress
        {
            get => _remoteAddress;
            set
            {
                _remoteAddress = value;
                NotifyOfPropertyChange(() => RemoteAddress);
            }
        }

        /// <summary>
        /// Список всех возмодных адресов в сети
        /// </summary>
        public IObservableCollection<string> RemoteAdressList { get; private set; }

        /// <summary>
        /// Удаленный порт
        /// </summary>
        private int _remotePort;

        /// <summary>
        /// Удаленный порт
        /// </summary>
        public int RemotePort
        {
            get => _remotePort;
            set
            {
                _remotePort = value;
                NotifyOfPropertyChange(() => RemotePort);
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Команда обновления списка устройств
        /// </summary>
        public void RefreshDevices()
        {
            // Each call queues an independent scan, and nothing prevents a new one while an
            // earlier scan is still running.
            ThreadPool.QueueUserWorkItem(GetRemoteAdressAsync);
        }

        /// <summary>
        /// Команда принять настройки
        /// </summary>
        public void SayOk()
        {
            // Closes the screen through Caliburn's TryClose with a true dialog result; the entered
            // addresses and ports remain readable on this view model.
            TryClose(true);
        }

        /// <summary>
        /// Команда отмена настроек
        /// </summary>
        public void SayCancel()
        {
            // Closes with a false dialog result and leaves the entered values as they are.
            TryClose(false);
        }
        #endregion
    }
}

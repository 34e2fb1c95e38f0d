/*
 * Sends exporter text to TCP clients that connect to a local endpoint. TcpIpRdfSettings holds that
 * endpoint and the group list. When the settings give a parseable address, the exporter opens a
 * TcpListener and a long-running task that accepts clients into a list guarded by _sync.
 * InternalSendData writes each buffer to every client and drops any that are disconnected or fail
 * to write. A change to a different endpoint closes all clients and the listener before a new one
 * starts, and Dispose closes them as well.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ElbeBex.Rdf
{
    public class TcpIpRdfSettings : JsonStringSerializable
    {
        public int LocalPort { get; set; }
        public string LocalAddress { get; set; }
        public UInt16[] GroupId { get; set; }

        /// <summary>
        /// Defaults: port 3535, no local address, and 16 group values, each with a single bit set
        /// from 1 to 32768.
        /// </summary>
        public static TcpIpRdfSettings GetDefaultSettings()
        {
            return new TcpIpRdfSettings()
                   {
                       LocalPort = 3535,
                       GroupId = new UInt16[]
                                     {
                                         1,
                                         2,
                                         4,
                                         8,
                                         16,
                                         32,
                                         64,
                                         128,
                                         256,
                                         512,
                                         1024,
                                         2048,
                                         4096,
                                         8192,
                                         16384,
                                         32768
                                     }
                   };
        }

        /// <summary>
        /// Formats address and port through the resource string; a null address prints as empty.
        /// </summary>
        public override string ToString()
        {
            return string.Format(RS.TcpIpRdfSettings_ToString, LocalAddress, LocalPort);
        }
    }

    public class TcpIpRdfExporter : BaseRdfTextExporter<TcpIpRdfSettings>
    {
        private TcpIpRdfSettings _settings;
        private TcpListener _listener;
        private readonly object _sync = new object();
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        /// <summary>
        /// Passed to the accept task when it starts; cancelled and disposed with the listener.
        /// </summary>
        private CancellationTokenSource _waitClientCancelToken;
        protected readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        public TcpIpRdfExporter(RdfExportSettings settings)
        {
            Update(settings);
        }

        protected override void InternalUpdateCustomSettings(TcpIpRdfSettings settings)
        {
            if(settings == null)
                throw new ArgumentNullException("settings");

            Logger.Trace("Update TcpIpExporter settings:{0}", settings);

            // Stored before validation, so InternalGetCustomSettings returns these settings even
            // when parsing fails.
            _settings = settings;
            if (settings.LocalAddress == null)
            {
                Description = RS.TcpIpRdfExporter_InternalUpdateCustomSettings_Desc;
                return;
            }
            IPEndPoint localEndpoint;
            try
            {
                localEndpoint = new IPEndPoint(IPAddress.Parse(settings.LocalAddress), settings.LocalPort);
                _settings = settings;
                // Group is updated only when the address parses.
                Group = settings.GroupId;
            }
            catch (Exception e)
            {
                Description = RS.TcpIpRdfExporter_InternalUpdateCustomSettings_Error;
                Logger.Error(e, string.Format(RS.TcpIpRdfExporter_InternalUpdateCustomSettings_LoggerError, settings));
                return;
            }

            LoadNewSettings(localEndpoint);
        }

        private void LoadNewSettings(IPEndPoint addr)
        {
            // IPEndPoint equality compares address and port; the same endpoint keeps the current
            // listener and its clients.
            if (_listener != null && _listener.LocalEndpoint.Equals(addr))
            {
                Logger.Trace("Настройки подключения TcpIpExporter совпадают с предыдущими", addr);
                return;
            }
            // Old clients and the listener are closed first, so the port is free before the new
            // listener binds.
            RemoveOldSettings();
            
            try
            {

                _listener = new TcpListener(addr);
                _listener.Start();
                _waitClientCancelToken = new CancellationTokenSource();
                // The token source is passed as the task's state argument. The accept loop ends
                // when stopping the listener makes AcceptTcpClient throw.
                Task.Factory.StartNew(InfinityWaitNewClients, _waitClientCancelToken, TaskCreationOptions.LongRunning);
               
            }
            catch (TaskCanceledException)
            {
                
            }
            catch (Exception e)
            {
                Description = RS.TcpIpRdfExporter_LoadNewSettings_SocketError;
                Logger.Error(e, "Ошибка подключения ПИ");
            }
        }

        /// <summary>
        /// Runs on the long-running task. It marks the exporter connected and accepts clients until
        /// the listener is cleared or an accept throws.
        /// </summary>
        private void InfinityWaitNewClients(object obj)
        {
            UpdateDescription();
            Logger.Trace("Wait tcp clients at {0}...", _listener.LocalEndpoint);

            IsConnected = true;
            while (_listener!=null)
            {
                try
                {
                    // Blocks until a client connects.
                    var soccet = _listener.AcceptTcpClient();
                    Logger.Trace("Connect tcp client {0}", soccet.Client.RemoteEndPoint);
                    lock (_sync)
                    {
                        _clients.Add(soccet);
                    }
                    UpdateDescription();
                }
                catch (Exception e)
                {
                    // Any exception ends the loop, including the one thrown when RemoveOldSettings
                    // stops the listener.
                    Logger.Error(e,"Wait client exception");
                    break;
                }
            }
        }

        /// <summary>
        /// Marks the exporter disconnected, then closes every client, cancels the token and stops
        /// the listener. All of this happens under _sync, so no send runs at the same time.
        /// </summary>
        private void RemoveOldSettings()
        {
            IsConnected = false;
            lock (_sync)
            {
                // Clients are closed and removed from the list.
                foreach (var client in _clients)
                    client.Close();
                _clients.Clear();
                if (_waitClientCancelToken != null)
                {
                    _waitClientCancelToken.Cancel();
                    _waitClientCancelToken.Dispose();
                    _waitClientCancelToken = null;
                }
                if (_listener != null)
                    _listener.Stop();
                _listener = null;
            }
        }

        protected override TcpIpRdfSettings InternalGetCustomSettings()
        {
            return _settings;
        }

        /// <summary>
        /// Returns when no listener is open. Each client gets the whole buffer, and disconnected or
        /// failing clients are removed from the list.
        /// </summary>
        public override void InternalSendData(byte[] data)
        {
            if (_listener == null)
                return;

            lock (_sync)
            {
                for (int index = 0; index < _clients.Count; index++)
                {
                    var client = _clients[index];
                    if (!client.Connected)
                    {
                        // Stepping the index back after RemoveAt keeps the next client from being
                        // skipped. For example, with [A, B] and A disconnected, the index goes 0,
                        // -1, 0, so B is still sent to.
                        _clients.RemoveAt(index);
                        index--;
                        UpdateDescription();
                        Logger.Trace("Remove client {0}", client.Client.RemoteEndPoint);
                        continue;
                    }
                    try
                    {
                        // The data is logged as UTF-8 text at Trace level before it is sent.
                        Logger.Trace("Send data {0}->{1} : {2}", _listener.LocalEndpoint, client.Client.RemoteEndPoint, Encoding.UTF8.GetString(data));
                        client.GetStream().Write(data, 0, data.Length);
                        continue;
                    }
                    catch (Exception e)
                    {
                        _clients.RemoveAt(index);
                        index--;
                        UpdateDescription();
                        Logger.Error(e, "Error send data to TCP\\IP exporter");
                    }
                }
            }
        }

        private void UpdateDescription()
        {
            var clientCount = _clients.Count;
            // Zero clients shows the waiting text; otherwise the count goes into the resource
            // format.
            Description = clientCount == 0 ? RS.TcpIpRdfExporter_UpdateDescription_Wait : string.Format(RS.TcpIpRdfExporter_UpdateDescription, clientCount);
        }

        /// <summary>
        /// Освобождает неуправляемые и управляемые ресурсы.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        public override void Dispose()
        {
            base.Dispose();
            // After base disposal, closes the clients and the listener; the accept loop then ends
            // on its next failed accept.
            RemoveOldSettings();
        }
    }

}

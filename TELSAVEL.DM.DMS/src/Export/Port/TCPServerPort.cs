/*
 * TCP server export port that accepts clients up to cMaxConnection and broadcasts every message to
 * all of them. tick drives a non-blocking accept cycle: it creates the listener on the address in
 * Conf.Option, keeps one pending accept task and adds its client once the task completes. trySend
 * writes to each connection and counts exceptions per connection, dropping a client that has
 * disconnected or keeps failing. The port counts as online and ready only while a client is
 * connected.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using Tormeno.Net;
using Tormeno.Net.Log;
using static Tormeno.Net.iSyncObject;
using static Tormeno.Net.Libs.Extension;
using System.Threading.Tasks;
using Tormeno.Net.Ports;

namespace TELSAVEL.DM.DMS.Export.Port
{
    public class TCPServerPort : iExportPort, iLogger {
		public const int cMaxConnectionError = 5;
		public const int cMaxConnection      = 100;

		public TCPServerPort(ExportManager em, PortConf conf)
		{
			ExportManager	= em;
			Conf			= conf;
            Logger = new LogNode(ExportManager.Logger, $"TCPServerPort{$"({conf.Option})"}");
		}

        public  ExportManager           ExportManager     {get;}
        public PortConf                 Conf              {get;}

        public void                     Dispose()
		{
			// dropConnection moves the last entry into the removed slot, so index 0 is dropped
			// until the list is empty.
			while (connections.Count > 0)
				dropConnection(0);
			tcp?.Stop();
			tcp = null;
		}

		private TcpListener                              tcp;
		private int                                      timer = 0;
		private Task<TcpClient>                          acceptor_task = null;
        private List<KeyValuePair<TcpClient, int /*IO error counter*/>>
                                                         connections   = new List<KeyValuePair<TcpClient, int>>();

		public  string                                   Title             => Conf.Title;
		public  bool                                     Online            => connections.Count > 0;
		public  bool                                     IsReadyToSend     => Online;
		public  Encoding 								 Encoding 		   {get; set;}
		public  int				                         ConnectionCount   => connections.Count;
		public  iLogNode                                 Logger            { get; }

        public bool                                      trySend(string s)
        {
            if (Encoding == null) Encoding = Encoding.ASCII;
            var b = Encoding.GetBytes(s);
			return trySend(b);
        }

        public bool                                      trySend(byte[] st)
        {
            for (int i = 0; i < connections.Count; i++) {
				var cl = connections[i].Key;
				try {
					if (!cl.Connected) {
						// Dropping moves the last connection into slot i, so stepping back makes
						// the loop visit it.
						dropConnection(i);
						i--;
						continue;
					}
					// The write is started without waiting for it, so only exceptions raised while
					// starting it reach the catch.
					cl.GetStream().WriteAsync(st, 0, st.Length);
				} catch (Exception e) {
					var error = connections[i].Value;
					// The counter is checked before it grows: failures one to five raise it to 5,
					// and the sixth drops the client.
					if (error >= cMaxConnectionError) {
						Logger.write(null, eLogType.Error, $"Разрываю соединение с {cl.Client.RemoteEndPoint} из за большого количества ошибок.");
						dropConnection(i);
						i--;
						continue;
					}
					Logger.write(null, eLogType.Error, $"Исключение при отправке на адрес {cl.Client.RemoteEndPoint} - {e}");
					connections[i] = new KeyValuePair<TcpClient, int>(connections[i].Key, ++error);
				}
			}
            // Reports success even with no clients or failed writes.
            return true;
        }

        public void                     tick(int dt)
		{
			// The timer is only positive after a failed listener creation, which delays the next
			// attempt by 5000 ms.
			timer -= dt;
			if (timer >= 0)
				return;
			timer = 0;
			acceptConnection();
		}

		private void                    acceptConnection()
		{
			if (tcp == null) { // create server
				try {
					var addr = UdpPortHandle.parseAddress(Conf.Option);
					tcp = new TcpListener(addr);
					tcp.Start(cMaxConnection);
				} catch (Exception e) {
					tcp = null;
					timer = 5000;
					Logger.write(null, eLogType.Error, "Исключение при создании сервера: " + e);
				}
			}
			// --- Process ---//
			try {
				if (tcp == null)
					return;
				if (acceptor_task == null)
					acceptor_task = tcp.AcceptTcpClientAsync();
				if (acceptor_task.isRunning())
					return;
				if (acceptor_task.IsCompleted) {
					var accepted = acceptor_task;
					// The task is cleared before Result is read, so a faulted accept is logged
					// below and replaced by a fresh one on the next tick.
					acceptor_task = null;
					var connection = accepted.Result;
					if (connections.Count >= cMaxConnection) {
						connection.Close();
						return;
					}
					connection.SendBufferSize   = 1024;
					connection.ReceiveBufferSize= 256;
					connection.NoDelay          = true;
					// A send timeout of 0 means no timeout; NoDelay turns off Nagle batching.
					connection.SendTimeout      = 0;
					connections.Add(new KeyValuePair<TcpClient, int>(connection, 0));
				}
			} catch (Exception e) {
				Logger.write(null, eLogType.Error, "Исключение при подключении: " + e);
			}
        }

        private void					dropConnection(int inx)
		{
			try {
				var cl = connections[inx];
				cl.Key.Close();
				// Swap-with-last removal, so connection order is not kept.
				connections[inx] = connections[connections.Count - 1];
				connections.RemoveAt(connections.Count - 1);
			} catch (Exception e) {
				Logger.write(null, eLogType.Error, "Исключение при сбросе подключения: " + e);
			}
		}
    }
}

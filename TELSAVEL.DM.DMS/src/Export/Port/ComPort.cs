/*
 * Serial-port export port that queues encoded messages and writes them from tick. trySend only
 * enqueues, up to tx_queue_cap messages each smaller than the driver buffer; tick retries opening
 * every cPortOpenTimeout ms while the port is closed and, once open, writes at most one queued
 * message per tick when the driver buffer has room. Repeated write failures close the port, which
 * returns it to the reopen cycle.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Collections.Generic;
using Tormeno.Net.Ports;
using Tormeno.Net;
using Tormeno.Net.Log;
using TELSAVEL.DM.DMS.Export;

namespace TELSAVEL.DM.DMS.Export.Port
{
	public class ComPort : iExportPort
	{
		public  const			int		cPortOpenTimeout  = 5000;	// msec
		public  const			int		cMaxErrorsToDrop = 5;		// Максимальное количество ошибок при передаче, когда порт грохается
		public	const			int		cPortTxBufferSize = 4096;	// The size if the driver TX buffer
		
		private SerialPort              port;					// ComPort
		private	int						timer = 0;
		private int 					error_count;
		private Encoding				encoding;
		
		//---------------- Передача сообщений -------------------------//
		
		private Queue<byte[]>			tx_queue;
		private readonly int			tx_queue_cap;
		
		public 							ComPort(ExportManager em, PortConf conf, int tx_queue_capacity = 16, Encoding port_encoding = null)
		{
			Conf				= conf;
			
			Host				= em;
			// The port must exist before Encoding is assigned, because the setter also configures
			// it.
			port           		= new SerialPort();
			Encoding			= port_encoding;
			
			tx_queue_cap		= tx_queue_capacity;
			tx_queue       		= new Queue<byte[]>(tx_queue_cap);
			// Starting near the timeout makes the first open attempt come after about 500 ms of
			// ticks.
			timer				= cPortOpenTimeout - 500;
			try {
				string p; int b;
				RS232Port.parsePortOption(Conf.Option, out p, out b);
				PortName	= p.ToUpper();
				Baudrate	= b <= 0 ? 9600 : b;
			} catch (Exception e) {
				Host.Logger.write(this, eLogType.Error, "Исключение при настройке порта: " + e);
			}
		}
		
        public  ExportManager			Host			{get;}
		public	string					PortName		{get; set;}
		public	int						Baudrate		{get; set;}
		public	string					Title			=> Conf.Title;
		public	Encoding				Encoding		{
			get { return encoding; }
			set {
				// Null selects ASCII.
				encoding = value ?? Encoding.ASCII;
				port.Encoding = encoding;
			}
		}
		
		public	PortConf				Conf			{get;}
		public 	bool					Online			=> port.IsOpen;
		public  bool					IsReadyToSend	=> tx_queue.Count < tx_queue_cap;
		
		public  bool					trySend(string s)
		{
			if (!IsReadyToSend)
				return false;
			var b = new byte[encoding.GetByteCount(s)];
			encoding.GetBytes(s, 0, s.Length, b, 0);
			return trySend(b);
		}
		
		public  bool					trySend(byte[] data)
		{
			if (data == null)
				throw new ArgumentNullException(nameof(data));
			// A message of cPortTxBufferSize bytes or more could never pass the free-space check
			// in send, so it is refused here.
			if (data.Length >= cPortTxBufferSize) 
				return false;
			if (!IsReadyToSend)
				return false;
			tx_queue.Enqueue(data);
			return true;
		}

		public  void					Dispose()
		{
			port?.Dispose();
			port = null;
		}
		
		public	void					tick(int dt)
		{
			timer += dt;
			if (!Online) {
				if (timer > cPortOpenTimeout) {
					// Subtracting keeps the surplus, so attempts stay on a 5000 ms cadence.
					timer -= cPortOpenTimeout;
					open();
				}
			} else if (tx_queue.Count > 0) {
				send();
			}
		}

		public override string			ToString() => String.Format("{0}({1})", Conf.Type, Conf.Option);
		
		private void					send()
		{
			var bytes = tx_queue.Peek();
			// The message stays queued until the driver buffer has more free bytes than its
			// length, and is dequeued only after a write that didn't throw.
			if (bytes.Length >= port.WriteBufferSize - port.BytesToWrite)
				return;
			try {
				port.Write(bytes, 0, bytes.Length);
				tx_queue.Dequeue();
			} catch { 
				error_count++;
			}
			// After cMaxErrorsToDrop failed writes the port is closed; tick then reopens it and
			// open resets the count.
			if (error_count >= cMaxErrorsToDrop  &&  port.IsOpen)
				port.Close();
		}
		
		private	bool					open()
		{
			if (port.IsOpen)
				port.Close();
			error_count			= 0;
			port.PortName		= PortName;
			port.DataBits		= 8;
			port.StopBits		= StopBits.One;
			port.ReadBufferSize	= 256;
			port.WriteBufferSize= cPortTxBufferSize;
			port.ReadTimeout	= 0;
			port.WriteTimeout	= -1;
			port.BaudRate		= Baudrate;
			port.RtsEnable		= true;
			port.DtrEnable		= true;
			// Open failures are swallowed; the outcome shows only through IsOpen, and tick retries
			// on its next cycle.
			try {
				port.Open();
			} catch (Exception ) {
			}
			return port.IsOpen;
		}
	}
}

using System;
using System.Text;


namespace Tormeno.Net.Libs {
	public class SerialStreamOverflowException : Exception {
		public SerialStreamOverflowException(string msg = null) : base(msg) {
		}
	}

	// Сериализованные данные
	// Сериализованный поток - в массиве byte[]
	// Хотя сериализованные данные можно передавать через массив, т.к. он имеет кол-во передаваемых данных, однако в случае отправления
	// пакетами через сеть обычным массивом, размер массива устанавливается равным размеру пакета, хотя на самом деле данные в массиве
	// могут быть намного меньше данных.
	// Таким образом сериализованные данные необходимо передавать вместе с информацией - сколько передаётся.
	// Данный класс облегчает работу, позволяя передавать сразу поток данных.
	// Разбиение (чтение) потока на переменные и структуры должны выполняться сериализаторами данных
	// Данный класс позволяет хранить данные при записи с позиции 0, и при чтении снимает данные с позиции 0,
	// при этом позиция увеличивается. Возможно чтение/запись из любого места, позволяет автоматически расширять
	// буфер при записи и формировать общий поток данных из нескольких источников
	public class SerialStream: iSerialStream {
		/// <summary>
		/// host[offset] is position 0; read and write positions are relative to offset.
		/// </summary>
		byte[] host;
		int offset;

		public SerialStream(int capacity = 256) {
			attach(new byte[capacity]);
		}

		public SerialStream(byte[] host, int offset = 0, int data_length = 0) {
			attach(host, offset, data_length);
		}

		//возможность клонирования, т.к. через конструктор можно сделать точечное привязывание к данным,
		//а через clone - полное копирование и возможность иметь несколько независимых позиций позиций чтения/записи
		public SerialStream(SerialStream o):this(o.Capacity) {
			// copyFrom reads from o and moves its read position, so it is put back afterwards.
			int pos = o.ReadPosition;
			copyFrom(o);
			o.ReadPosition = pos;
		}

		public byte[] Host { get { return host; } }
		/// <summary>
		/// Capacity is what remains after offset, not the array length.
		/// </summary>
		public int Capacity { get { return host.Length - offset; }}
		public int WritePosition { get;set; }
		public int ReadPosition { get;set; }
		/// <summary>
		/// Bytes written but not read yet; reading never frees space for writing.
		/// </summary>
		public int Length { get { return WritePosition -ReadPosition; } }
		public bool Empty { get { return WritePosition == ReadPosition;} }

		// выделение места для потока
		public void attach(byte[] host, int offset = 0, int data_length = 0) {
			this.host = host;
			this.offset = offset;
			// data_length marks bytes already present in host as ready to read.
			this.WritePosition = data_length;
			this.ReadPosition = 0;
		}
		
		public void clear() {
			this.WritePosition = 0;
			this.ReadPosition = 0;
		}
		
		// возвращает данные и читает
		public int pop() {
			if(this.ReadPosition >= this.WritePosition) return -1;
			return (int)host[offset+this.ReadPosition++];
		}

		// возвращает данные но не читает
		public int peek() {
			if(this.ReadPosition >= this.WritePosition) return -1;
			return (int)host[offset+this.ReadPosition];
		}

		public bool push(byte value) {
			// A full stream returns false rather than growing the array.
			if(WritePosition >= Capacity) return false;
			host[offset+this.WritePosition++] = value;
			return true;
		}

		public int copyFrom(iFlow src, int cnt = -1) {
			int free = Capacity-this.WritePosition;
			// A negative count or one larger than the free space means all free space.
			if(cnt < 0 || cnt > free) cnt = free;
			int r = src.read(host, offset+this.WritePosition, cnt);
			WritePosition+=r;
			return r;
		}
		
		
		public int read(byte[] dest, int off, int count) {
			if(count > this.Length) count = this.Length;
			// Reads stop at WritePosition; count is cut down to Length first.
			for(int n=0; n<count; n++) dest[off++] = host[offset+this.ReadPosition++];
			return count;
		}

		public int write(byte[] src, int off, int count) {
			int free = Capacity - this.WritePosition;
			// Bytes that do not fit are dropped silently; the return value tells how many were
			// written.
			if(count > free) 
				count = free;
			for(int n=0; n<count; n++) host[offset+ this.WritePosition++] = src[off++];
			return count;
		}

		public override string ToString() {
			StringBuilder b = new StringBuilder(1024);
			int ln = this.Length;
			b.Append('[');
			b.Append(ln);
			b.Append("] ");
			// At most 256 bytes are dumped in hex, while the prefix shows the full length.
			if(ln > 256) ln = 256;
			for(int n=0; n<ln; n++) {
				b.Append(host[offset+ReadPosition+n].ToString("X")); b.Append(' ');
			}

			return b.ToString();
		}
	}

}

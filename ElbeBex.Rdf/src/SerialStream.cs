/*
 * Adapts a SerialPort to the buffered-flow interface, in which BytesToWrite means free space in
 * the output buffer rather than pending bytes.
 */
using System;
using System.IO.Ports;
using Tormeno.Net.Libs;

namespace ElbeBex.Rdf
{
    /// <summary>
    /// Реализация iBufferedFlow c методами записи и чтения из/в последовательного порта
    /// </summary>
    public class SerialStream : iBufferedFlow, IDisposable
    {
        public SerialStream(SerialPort port)
        {
            Port = port;
        }
        #region Port

        public SerialPort Port { get; private set; }

        public virtual int BytesToRead
        {
            get { return Port.BytesToRead; }
        }

        /// <summary>
        /// Example: WriteBufferSize 200 with 150 bytes pending leaves 50.
        /// </summary>
        public virtual int BytesToWrite
        {
            get
            {
                return Port.WriteBufferSize - Port.BytesToWrite;
            }
        }

        public virtual bool WriteComplete { get { return Port.BytesToWrite == 0; } }

        /// <summary>
        /// A negative count means as many bytes as currently fit; only the bytes actually read from
        /// src are written.
        /// </summary>
        public virtual int copyFrom(iFlow src, int cnt = -1)
        {
            if (cnt < 0)
                cnt = BytesToWrite;

            byte[] buff = new byte[cnt];
            cnt = src.read(buff, 0, cnt);
            Port.Write(buff, 0, cnt);
            return cnt;
        }

        public virtual int read(byte[] dest, int offset, int count)
        {
            return Port.Read(dest, offset, count);
        }

        /// <summary>
        /// The count is truncated to the free space without error, and the number written is
        /// returned, so callers must compare the result to detect lost bytes.
        /// </summary>
        public virtual int write(byte[] src, int offset, int count)
        {
            if (count >= BytesToWrite)
                count = BytesToWrite;
            Port.Write(src, offset, count);
            return count;
        }

        public void Dispose()
        {
            if (Port != null)
            {
                Port.Dispose();
            }

            Port = null;
        }

        #endregion
    }
}

// Stand-in for NationalInstruments.VisaNS.MessageBasedSession: a text session to one instrument.
// Write sends a message, ReadString/ReadByteArray read the instrument's next reply and Query does
// both; a read with no reply waiting fails as a VISA timeout does.
using System;
using System.Text;

namespace NationalInstruments.VisaNS
{
    public class MessageBasedSession : IDisposable
    {
        private readonly SimulatedOscilloscope _instrument;
        private bool _disposed;

        internal MessageBasedSession(string resourceName, SimulatedOscilloscope instrument)
        {
            ResourceName = resourceName;
            _instrument = instrument;
        }

        public string ResourceName { get; }

        /// <summary>I/O timeout in milliseconds.</summary>
        public int Timeout { get; set; } = 2000;

        public int DefaultBufferSize { get; set; } = 4096;

        public void Write(string message)
        {
            CheckOpen();
            _instrument.Receive(message);
        }

        public string ReadString()
        {
            CheckOpen();
            var reply = _instrument.TakeReply();
            if (reply == null)
                throw new TimeoutException($"VI_ERROR_TMO: {ResourceName} has no reply to read.");
            return reply;
        }

        public byte[] ReadByteArray()
        {
            return Encoding.ASCII.GetBytes(ReadString());
        }

        public string Query(string message)
        {
            Write(message);
            return ReadString();
        }

        public void Dispose()
        {
            _disposed = true;
        }

        private void CheckOpen()
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(MessageBasedSession));
        }
    }
}

/*
 * Wraps a received TraceMessageInfo for display and filtering by copying its fields into
 * properties once at construction. Only this class can set them, so filters read stable values.
 */
using System;
using Net.Services.Trace;

namespace ElbeBex.TraceViewer
{
    public class TraceEventViewModel
    {
        private TraceMessageInfo _traceMessageInfo;

        public TraceEventViewModel(TraceMessageInfo receivedMessage)
        {
            _traceMessageInfo = receivedMessage;

            Created = _traceMessageInfo.Created;
            Object = _traceMessageInfo.Object;
            Subject = _traceMessageInfo.Subject;
            Address = _traceMessageInfo.Address;
            Text = _traceMessageInfo.Text;
            // The message's User field is exposed here as UserName.
            UserName = _traceMessageInfo.User;
        }

        public DateTime Created { get; private set; }
        public string UserName { get; private set; }
        public string Object { get; private set; }
        public string Subject { get; private set; }
        public string Address { get; private set; }
        public string Text { get; private set; }
    }
}

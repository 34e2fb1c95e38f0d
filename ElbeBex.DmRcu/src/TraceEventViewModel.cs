/*
 * Turns two trace message types into one read-only view model shape for display and filtering.
 */
using System;
using Net.Services.DmV4;
using Net.Services.Trace;

namespace ElbeBex.DmRcu
{
    /// <summary>
    /// Values are copied once in a constructor, and the properties have no setters.
    /// </summary>
    public class TraceEventViewModel
    {
        #region Ctor

        public TraceEventViewModel(TraceMessageInfo receivedMessage)
        {
            var message = receivedMessage;

            this.Created = message.Created;
            this.Object = message.Object;
            this.Subject = message.Subject;
            this.Address = message.Address;
            this.Text = message.Text;
            this.UserName = message.User;
        }

        /// <summary>
        /// Object and Subject take the Title of the nested records. Address is never set here, so
        /// it stays null for messages built from a TraceRecord.
        /// </summary>
        public TraceEventViewModel(TraceRecord receivedMessage)
        {
            var message = receivedMessage;

            this.Created = message.Created;
            this.Object = message.Object.Title;
            this.Subject = message.Subject.Title;
            this.Text = message.Text;
            this.UserName = message.User;
        }

        #endregion

        #region Public properties

        public DateTime Created { get; }

        public string UserName { get; }

        public string Object { get; }

        public string Subject { get; }

        public string Address { get; }

        public string Text { get; }

        #endregion
    }
}

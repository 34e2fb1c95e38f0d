/*
 * Stores one subscription's handle, options, password and status counters, and presents the
 * handle, subscriber address and option priority through the explicit iSender members. Closing,
 * whatever the reason, issues the Unsubscribe command.
 */
using Tormeno.Net.Libs;

namespace Tormeno.Net.Service.Publisher.Server
{
    public partial class PublisherSubscription: iPublisherSubscription
    {
        /// <summary>
        /// Plain holder for the Dropped, Length and Position counters exposed as Status.
        /// </summary>
        class StatusImpl : iStatus
        {
            public uint Dropped { get; set; }
            public uint Length { get; set; }
            public uint Position { get; set; }
        }

        /// <summary>
        /// Set once in the constructor; when no pass argument is given it is 0, so checkPass(0)
        /// then succeeds.
        /// </summary>
        private int password;

        public PublisherSubscription(int handle, SubscriptionOption op, int pass = 0)
        {
            Handle = handle;
            password = pass;

            Options = op;
            Status = new StatusImpl();
        }

        public int Handle { get; }

        public iNetAddress SubscriptorAddress { get; set; }
        public SubscriptionOption Options { get; set; }

        public iStatus Status { get; }

        /// <summary>
        /// The reason argument is not used; every close sends Unsubscribe with argument 0.
        /// </summary>
        public void close(eCloseReason reason)
        {
            command(eCommand.Unsubscribe, 0);
        }

        public bool checkPass(int pass)
        {
            return (password == pass);
        }

        #region iSender implementaion

        int iSender.Handle
        {
            get
            {
                return Handle;
            }
        }

        iNetAddress iSender.Address
        {
            get
            {
                return SubscriptorAddress;
            }
        }

        /// <summary>
        /// Read from the current Options on each access, so replacing Options changes the priority
        /// senders see.
        /// </summary>
        int iSender.Priority
        {
            get
            {
                return Options.priority;
            }
        }

        #endregion
    }
}

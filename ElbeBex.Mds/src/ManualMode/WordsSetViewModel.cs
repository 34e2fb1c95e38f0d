/*
 * Generic base that polls the device for a package of type T and distributes it, along with send
 * settings, to child view models. Init must run before anything is polled. It subscribes this
 * object to connected-block notifications and starts a CallbackSampler that calls the derived
 * UpdateReceiveSet, using _period for both timing arguments. Every sample that is neither an error
 * nor null is passed to each child implementing IUpdatable<T>. Activate and Deactivate only flip
 * IsPolling, which derived classes check. The Update and WriteChanges pairs forward send type,
 * channel, source ID and configuration to children implementing the matching interface.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using ElbeBex.Mds.ILS;
using ElbeBex.Mds.VOR;
using Net.Services.Mds;

namespace ElbeBex.Mds.ManualMode
{
    public abstract class WordsSetViewModel<T> : ControlsGroupViewModel, IWordsSetViewModel,
        IUpdatable<EArincTypeSendEnum>, IUpdatable<EArincChannelEnum>, IUpdatable<ESourceIDEnum>,
        IUpdatable<AscdConfiguration>, IObserver<EConnectedBlocksEnum>, IActivatable
    {
        /// <summary>
        /// Null until Init creates it.
        /// </summary>
        private CallbackSampler<T> _receiveSampler;

        /// <summary>
        /// Returning null makes OnUpdateReceiveSet skip distribution, so children keep their last
        /// data.
        /// </summary>
        protected abstract Task<T> UpdateReceiveSet();

        /// <summary>
        /// Holds the latest value from BlocksConnected; until the first notification it is the
        /// enum's default value.
        /// </summary>
        protected EConnectedBlocksEnum ConnectedBlock { get; set; }

        /// <summary>
        /// False until Activate is called, so a freshly created set does not poll data.
        /// </summary>
        protected bool IsPolling { get; private set; }

        protected IAscd Driver { get; }

        /// <summary>
        /// 500 ms between samples.
        /// </summary>
        private readonly TimeSpan _period = TimeSpan.FromMilliseconds(500);

        protected WordsSetViewModel(IAscd driver)
        {
            Driver = driver;
        }

        public void Init(CancellationToken cancel)
        {
            Driver.BlocksConnected.Subscribe(this, cancel);

            _receiveSampler = new CallbackSampler<T>(_period, _period, UpdateReceiveSet, cancel);

            // Cancelling the token disposes the sampler, so polling stops together with the
            // subscriptions tied to the same token.
            cancel.Register(() =>
                {
                    _receiveSampler?.Dispose();
                });

            _receiveSampler.Subscribe(OnUpdateReceiveSet, cancel);
        }

        private void OnUpdateReceiveSet(Sample<T> sample)
        {
            // Error samples and nulls from a non-polling derived class are dropped here.
            if (sample.IsError || sample.Value == null)
                return;

            foreach (var a in this.Items.Select(a => a as IUpdatable<T>).IgnoreNulls())
            {
                a.Update(sample.Value);
            }
        }

        #region IUpdatable

        /// <summary>
        /// Each Update and WriteChanges below only forwards the value to children that implement
        /// the same IUpdatable interface, and does nothing when there are none.
        /// </summary>
        public void Update(EArincTypeSendEnum value)
        {
            foreach (var a in Items.Select(a => a as IUpdatable<EArincTypeSendEnum>).IgnoreNulls())
            {
                a.Update(value);
            }
        }

        public void WriteChanges(EArincTypeSendEnum value)
        {
            foreach (var a in Items.Select(a => a as IUpdatable<EArincTypeSendEnum>).IgnoreNulls())
            {
                a.WriteChanges(value);
            }
        }

        public void Update(EArincChannelEnum value)
        {
            foreach (var a in Items.Select(a => a as IUpdatable<EArincChannelEnum>).IgnoreNulls())
            {
                a.Update(value);
            }
        }

        public void WriteChanges(EArincChannelEnum value)
        {
            foreach (var a in Items.Select(a => a as IUpdatable<EArincChannelEnum>).IgnoreNulls())
            {
                a.WriteChanges(value);
            }
        }

        public void Update(ESourceIDEnum value)
        {
            foreach (var a in Items.Select(a => a as IUpdatable<ESourceIDEnum>).IgnoreNulls())
            {
                a.Update(value);
            }
        }

        public void WriteChanges(ESourceIDEnum value)
        {
            foreach (var a in Items.Select(a => a as IUpdatable<ESourceIDEnum>).IgnoreNulls())
            {
                a.WriteChanges(value);
            }
        }

        public void Update(AscdConfiguration value)
        {
            foreach (var a in Items.Select(a => a as IUpdatable<AscdConfiguration>).IgnoreNulls())
            {
                a.Update(value);
            }
        }

        public void WriteChanges(AscdConfiguration value)
        {
            foreach (var a in Items.Select(a => a as IUpdatable<AscdConfiguration>).IgnoreNulls())
            {
                a.WriteChanges(value);
            }
        }

        #endregion

        #region IObserver

        /// <summary>
        /// Virtual so that derived sets can change visibility after the block is stored.
        /// </summary>
        public virtual void OnNext(EConnectedBlocksEnum value)
        {
            ConnectedBlock = value;
        }

        /// <summary>
        /// Notification errors are ignored, and ConnectedBlock keeps its last value.
        /// </summary>
        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
        }

        #endregion

        #region IActivatable

        /// <summary>
        /// The sampler keeps running either way; this flag only decides whether derived fetches do
        /// any work.
        /// </summary>
        public void Activate()
        {
            IsPolling = true;
        }

        public void Deactivate()
        {
            IsPolling = false;
        }

        #endregion

    }
}

/*
 * Turns frames and states into ASCII text messages, each wrapped in a line feed and a carriage
 * return, and passes them to the subclass through InternalSendData. Data messages carry the
 * bearing, the frequency in MHz and a group mask for the channel. State messages are limited to
 * one per three seconds, and SecondTick fills any silence longer than four seconds with an
 * unknown-state message.
 */
using System;
using System.Globalization;
using System.Text;

namespace ElbeBex.Rdf
{
    public abstract class BaseRdfTextExporter<TSettigns> : BaseRdfExporter<TSettigns>
        where TSettigns : IStringSerializable, new()
    {
        /// <summary>
        /// en-US formatting keeps the decimal separator a dot regardless of the machine's culture.
        /// </summary>
        private readonly CultureInfo _culture = CultureInfo.CreateSpecificCulture("en-US");
        private int[] _chanGroup;
        private ushort[] _group;
        private DateTime _lastUpdate = DateTime.MinValue;
        private DateTime _lastSendData = DateTime.MinValue;
        private readonly TimeSpan _minUpdateTime = TimeSpan.FromSeconds(3);
        private object _sync = new object();
        

        public BaseRdfTextExporter()
        {
            // A single group containing all sixteen channels, so every channel reports group mask
            // 1.
            Group = new ushort[]{ushort.MaxValue};
        }

        protected ushort[] Group
        {
            get
            {
                lock (_sync)
                {
                    return _group;
                }
            }

            set
            {
                lock (_sync)

                {
                    _group = value;
                    FormatForChannels(value);
                }
            }
        }

        /// <summary>
        /// Transposes the masks: Group[j] has bit i set when channel i belongs to group j, and the
        /// result gives each channel a mask of its groups. Example: Group {0x0003, 0x0002} makes
        /// channel 0 report 1 and channel 1 report 3.
        /// </summary>
        private void FormatForChannels(ushort[] value)
        {
            _chanGroup = new int[16];
            for (int i = 0; i < 16; i++)
            {
                for (int j = 0; j < value.Length; j++)
                {
                    if ((value[j] & 1 << i) > 0)
                        _chanGroup[i] = _chanGroup[i] | (1 << j);
                }
            }
        }

        public abstract void InternalSendData(byte[] data);

        protected override void InternalHandle(RdfTargetAction rdfTargetFrame)
        {
            
        }

        protected override void InternalHandle(RdfTargetFrame value)
        {
            // Channel numbers start at 1 and are clamped to 0..15, so 0 or 20 still map to a valid
            // entry.
            var channel = Math.Min(value.ChannelNumber - 1, 15);
            channel = Math.Max(0, channel);

            var builder = new StringBuilder();
            builder.Append('\n');
            builder.Append("RDF734Data{");
            // Example: 90 degrees at 121 500 000 Hz on a default channel gives
            // peleng:"90.0",freq:"121.500",group:1.
            builder.AppendFormat(_culture, "peleng:\"{0:F1}\",freq:\"{1:F3}\",group:{2}", value.Direction, value.Freq / 1e6, _chanGroup[channel]);
            builder.Append("}");
            builder.Append('\r');
            string text = builder.ToString();
            var data = Encoding.ASCII.GetBytes(text);
            
            InternalSendData(data);
            _lastSendData = DateTime.Now;
        }

        protected override void InternalHandle(RdfState value)
        {
            // Only state messages are throttled; a state arriving within three seconds of the last
            // one is dropped, not delayed.
            if (DateTime.Now - _lastUpdate < _minUpdateTime)
                return;

            _lastUpdate = DateTime.Now;
            
            var builder = new StringBuilder();
            builder.Append('\n');
            builder.Append("RDF734State{");
            builder.AppendFormat(_culture, "state:{0}", ConvertStateToString(value.State));
            builder.Append("}");
            builder.Append('\r');
            string text = builder.ToString();
            var data = Encoding.ASCII.GetBytes(text);
            
            InternalSendData(data);
            _lastSendData = DateTime.Now;
        }

        public override void SecondTick(long delta)
        {
            // Data and state messages both reset the silence clock, so this filler goes out only
            // when nothing at all was sent for over four seconds.
            if (DateTime.Now - _lastSendData > TimeSpan.FromSeconds(4))
            {
                var builder = new StringBuilder();
                builder.Append('\n');
                builder.Append("RDF734State{");
                builder.AppendFormat(_culture, "state:{0}", ConvertStateToString(RdfStateEnum.Unknown));
                builder.Append("}");
                builder.Append('\r');
                string text = builder.ToString();
                var data = Encoding.ASCII.GetBytes(text);

                InternalSendData(data);
                _lastSendData = DateTime.Now;

            }
        }

        private string ConvertStateToString(RdfStateEnum state)
        {
            switch (state)
            {
                case RdfStateEnum.Unknown:
                    return "unkn";
                case RdfStateEnum.Normal:
                    return "ok";
                case RdfStateEnum.Warning:
                    return "warn";
                case RdfStateEnum.Error:
                    return "alarm";
                default:
                    // Unlisted values throw instead of producing an unknown tag.
                    throw new ArgumentOutOfRangeException("state");
            }
        }
    }
}

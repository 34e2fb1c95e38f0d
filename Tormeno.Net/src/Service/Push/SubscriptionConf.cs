using Tormeno.Net.Desc;

namespace Tormeno.Net.Service.Push
{
    /// <summary>
    /// Options a subscriber sends with its subscription ("conf" argument of subscribe).
    /// </summary>
    public class SubscriptionConf
    {
        public SubscriptionConf()
        {
            reset();
        }

        /// <summary>
        /// The subscriber acknowledges each message with an Ack control call.
        /// </summary>
        public bool UseExplicitAck { get; set; }

        public void copyFrom(SubscriptionConf o)
        {
            UseExplicitAck = o.UseExplicitAck;
        }

        public void reset()
        {
            UseExplicitAck = false;
        }

        public void save(Instance dst)
        {
            dst.Value.explicit_ack = UseExplicitAck ? 1 : 0;
        }

        public void load(Instance src)
        {
            UseExplicitAck = (int)src.Value.explicit_ack != 0;
        }
    }
}

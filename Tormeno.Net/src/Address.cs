/*
 * Models three kinds of network destination behind the shared iNetAddress contract: a path-routed
 * mail address, a numbered echo channel and a flag-set broadcast. A factory builds them from
 * paths, ids, flags or text. Each kind writes itself into a TransportFrame through its own
 * TransportStuff call, gives fixed IsMail/IsEcho/IsBroadcast answers and reports a response-time
 * factor: the path length for mail, 10 for echo, and 10 or 3 for broadcast. Equality holds only
 * between two addresses of the same class, so a mail address and an echo address never compare
 * equal.
 */
using Tormeno.Net.Pkt;
using Tormeno.UDDB;
using Tormeno.UDDB.Libs;
using System; // IEquatable

namespace Tormeno.Net
{
    public class MailAddress : iNetAddress, IEquatable<iNetAddress>
    {
        /// <summary>
        /// A null path leaves Path null instead of building an empty one; each other constructor
        /// gives Path a new NetPath.
        /// </summary>
        public MailAddress(NetPath p) { Path = ((p == null) ? null : (new NetPath(p))); }
        public MailAddress(MailAddress o) { Path = new NetPath(o.Path); }
        public MailAddress(string p) { Path = new NetPath(p); }
        public MailAddress(byte direction) { Path = new NetPath(direction); }
        public MailAddress() { Path = new NetPath(); }

        public NetPath Path { get; private set; }

        public void save(TransportFrame dest)
        {
            TransportStuff.createMail(dest, Path);
        }

        public bool IsMail { get { return true; } }
        public bool IsEcho { get { return false; } }
        public bool IsBroadcast { get { return false; } }

        public iNetAddress clone()
        {
            return new MailAddress(this);
        }

        public bool isResolved { get { return true; } }

        /// <summary>
        /// Grows with the number of path elements, e.g. a three-element path yields 3 and a
        /// zero-length path yields 0.
        /// </summary>
        public int getResponseTimeFactor()
        {
            return Path.Length;
        }

        #region Equatable

        /// <summary>
        /// Returns false for null or any non-mail address; otherwise the two paths are compared
        /// with NetPath.Equals.
        /// </summary>
        public bool Equals(iNetAddress other)
        {
            var o = other as MailAddress;
            if (o == null)
                return false;
            return o.Path.Equals(this.Path);
        }

        #endregion

        public override string ToString()
        {
            return Path.ToString();
        }
    }
    public class EchoAddress : iNetAddress, IEquatable<iNetAddress>
    {
        public EchoAddress(int echoId) { EchoID = echoId; }
        public EchoAddress(EchoAddress o) { EchoID = o.EchoID; }
        /// <summary>
        /// TrimStart drops any number of leading '#' characters, then StringStream.parseHex reads
        /// the rest; only values 0 through 15 are kept, so the id fits one hex digit. Null, empty,
        /// unparsable or larger input ends in the exception. Example: "#A" parses to 10, and
        /// ToString turns 10 back into "#A".
        /// </summary>
        public EchoAddress(string s)
        {
            if (!string.IsNullOrEmpty(s))
            {
                s = s.TrimStart('#');
                ulong i;
                if (StringStream.parseHex(s, out i))
                {
                    if (i >= 0 && i <= 15)
                    {
                        EchoID = (int)i;
                        return;
                    }
                }
            }
            throw new Exception("Unknown echo-address format");
        }

        public int EchoID { get; set; }

        public void save(TransportFrame dest)
        {
            TransportStuff.createEcho(dest, EchoID);
        }

        public bool IsMail { get { return false; } }
        public bool IsEcho { get { return true; } }
        public bool IsBroadcast { get { return false; } }

        public iNetAddress clone()
        {
            return new EchoAddress(this);
        }

        public bool isResolved { get { return true; } }

        /// <summary>
        /// Fixed at 10 whatever the echo id.
        /// </summary>
        public int getResponseTimeFactor()
        {
            return 10;
        }

        #region Equatable

        public bool Equals(iNetAddress other)
        {
            var o = other as EchoAddress;
            if (o == null)
                return false;
            return o.EchoID == this.EchoID;
        }

        #endregion

        public override string ToString()
        {
            // Renders the id in uppercase hex after a '#', which is the same form the string
            // constructor accepts.
            return "#" + EchoID.ToString("X");
        }
    }
    public class BroadcastAddress : iNetAddress, IEquatable<iNetAddress>
    {
        public BroadcastAddress(BroadcastAddress o)
        {
            Target = o.Target;
        }
        public BroadcastAddress(eBroadcastTarget target)
        {
            Target = target;
        }

        public eBroadcastTarget Target { get; set; }

        public void save(TransportFrame dest)
        {
            TransportStuff.createBroadcast(dest, Target);
        }

        public bool IsMail { get { return false; } }
        public bool IsEcho { get { return false; } }
        public bool IsBroadcast { get { return true; } }

        public iNetAddress clone()
        {
            return new BroadcastAddress(this);
        }

        public bool isResolved { get { return true; } }

        /// <summary>
        /// Any set containing Global takes the larger factor, e.g. Node|Global yields 10 while
        /// Node|Point yields 3.
        /// </summary>
        public int getResponseTimeFactor()
        {
            if (Target.HasFlag(eBroadcastTarget.Global))
                return 10;
            return 3;
        }

        #region Equatable

        public bool Equals(iNetAddress other)
        {
            var o = other as BroadcastAddress;
            if (o == null)
                return false;
            return o.Target == this.Target;
        }

        #endregion

        public override string ToString()
        {
            return TransportStuff.render(Target);
        }
    }

    /// <summary>
    /// Network dialect style address factory
    /// </summary>
    public static class AddressFactory
    {
        /// <summary>
        /// Prefix characters for text addresses; parse checks only the first three of these.
        /// </summary>
        public const char cAbsolutePathPrefix = '@';
        public const char cRelativePathPrefix = '&';
        public const char cEchoPrefix = '#';
        public const char cBroadcastPrefix = '!';

        public static MailAddress create(
            NetPath forward_path)
        {
            return new MailAddress(forward_path);
        }
        public static MailAddress create(
            string forward_path)
        {
            return new MailAddress(new NetPath(forward_path));
        }

        /// <summary>
        /// Builds the address from the backward path, then calls swap on the new address's Path
        /// rather than on the argument variable.
        /// </summary>
        public static MailAddress createFromBackpath(NetPath backward_path)
        {
            var r = new MailAddress(backward_path);
            r.Path.swap();
            return r;
        }

        public static EchoAddress create(int echo_id)
        {
            return new EchoAddress(echo_id);
        }

        public static BroadcastAddress create(eBroadcastTarget target)
        {
            return new BroadcastAddress(target);
        }
        /// <summary>
        /// Each true flag ORs in its target bit and each false one adds Nothing, e.g. node and
        /// global true gives Node|Global, and all four false gives Nothing.
        /// </summary>
        public static BroadcastAddress create(bool node, bool point, bool dumb, bool global)
        {
            return create((node ? eBroadcastTarget.Node : eBroadcastTarget.Nothing)
                | (point ? eBroadcastTarget.Point : eBroadcastTarget.Nothing)
                | (dumb ? eBroadcastTarget.Dumb : eBroadcastTarget.Nothing)
                | (global ? eBroadcastTarget.Global : eBroadcastTarget.Nothing));
        }

        public static Service.Infra.URL createURL(string url) { return new Service.Infra.URL(url); }

        /// <summary>
        /// legacy
        /// </summary>
        public static iNetAddress parse(string s)
        {
            // Null or empty text yields a mail address built from an empty string, not null or an
            // exception.
            if (string.IsNullOrEmpty(s))
                return new MailAddress(string.Empty);

            // Only the first character picks the kind. '#' goes to the echo parser, which throws
            // on a bad id; '@' and '&' are stripped and the rest becomes a mail path. Any other
            // text, including text starting with '!', is taken whole as a mail path.
            if (s[0] == cEchoPrefix)
                return new EchoAddress(s);
            if (s[0] == cAbsolutePathPrefix || s[0] == cRelativePathPrefix)
                return new MailAddress(s.Substring(1));
            return new MailAddress(s);
        }
    }
}

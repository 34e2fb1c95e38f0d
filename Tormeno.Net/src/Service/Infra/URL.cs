/*
 * An address whose equality depends on its stored string and which compares equal only to other
 * URLs; clone copies that string through the copy constructor. It reports itself as a mail
 * address, never echo or broadcast, with a response time factor of 0.
 */
using System;

namespace Tormeno.Net.Service.Infra {
    public class URL : iNetAddress, IEquatable<iNetAddress> {
        public URL(string url) {}

        public URL(URL o) { url = o.url; }


        private bool resolve() {
            return false;
        }

        public bool isResolved => false;


        private string url;

        public bool Equals(iNetAddress other) => other is URL o && url == o.url;

        public void save(Pkt.TransportFrame dest) {
            resolve();
        }

        public iNetAddress clone() {
            return new URL(this);
        }

        public bool IsMail => true;

        public bool IsEcho => false;

        public bool IsBroadcast => false;

        public int getResponseTimeFactor() {
            return 0;
        }
        public override string ToString() => url;
    }
}

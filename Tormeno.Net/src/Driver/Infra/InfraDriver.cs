/*
 * Exposes an infra instance's identity to a server as readable and writable properties. install
 * must run first: it stores the host and server that init, isStaticAPath and APath dereference,
 * runs the initiator callback, then binds getters and a setter for the instance, isAPathStatic and
 * identity properties; uninstall unbinds them. The static flag and address path are not stored
 * here but live in the host's InfraAPath, so every handler reads and writes that shared state.
 */
using System;
using Tormeno.Net.Driver.URB;
using Tormeno.Net.FrontEnd;

namespace Tormeno.Net.Driver.Infra {
    public class InfraDriver : iDriver, iSyncObject, iInfra {
        public event Action<string,bool,Point> onIdentityUpdated; 
        public int Version { get { return 0; } }
        
        public int InterfaceID {
            get { return WellKnownStuff.getInterfaceID(Tormeno.Net.WellKnownInterface.Infra); }
        }
        public iDriverManager Host { get; private set; }
        public bool Installed { get; private set; }
        public bool Initialised { get; private set; }

        /// <summary>
        /// Copies the name, static flag and path from another infra into this one; with no argument
        /// only Initialised is set.
        /// </summary>
        public void init(iInfra initial = null) {
            if (initial != null) {
                this.InfraName = initial.InfraName;
                Host.Host.InfraAPath.setup(initial.isStaticAPath, initial.APath);
            }
            this.Initialised = true;
        }

        public bool init(string fullname, string apath_down = null, string apath_up = null) {
            this.InfraName = fullname;
            // Both directions are needed for a static path; if either is null or empty the path is
            // cleared and made dynamic. Always returns true.
            if (string.IsNullOrEmpty(apath_up) || string.IsNullOrEmpty(apath_down)){
                this.isStaticAPath = false;
                this.APath.clear();
            } else {
                Host.Host.InfraAPath.setup(true, new Point(apath_down, apath_up));
            }
            return true;
        }

        public iServerInterface Server { get; private set; }

        public void install(iDriverManager host, iServerInterface server, Func<iDriver, bool> initiator) {
            this.Host = host;
            this.Server = server;

            initiator(this);
            // Fills the reply with the card's ids, the current path and the name, then answers the
            // request through its property.
            this.Server.Properties.getItem("instance").Get = (h)=> {
                h.Value.Value.cid = host.Host.Card.CID;
                h.Value.Value.vid = host.Host.Card.VID;
                h.Value.Value.sn = host.Host.Card.SN;
                Desc.InstanceStuff.set(h.Value.getItem("point"), this.APath);
                h.Value.Value.name = InfraName;
                h.Property.reply(h);
            };

            this.Server.Properties.getItem("isAPathStatic").Get = (h) => {
                h.Value.Value = isStaticAPath ? 1 : 0;
                h.Property.reply(h);
            };

            this.Server.Properties.getItem("identity").Get = (h) => {
                h.Value.Value.name = InfraName;
                h.Value.Value.use_static_apath = isStaticAPath;
                Desc.InstanceStuff.set(h.Value.getItem("point"), this.APath);
                h.Property.reply(h);
            };

            this.Server.Properties.getItem("identity").Set = (h) => {
                this.InfraName = (string) h.Value.Value.name;
                this.isStaticAPath = ((int) h.Value.Value.use_static_apath) != 0;
                var apath = new Point();
                // The incoming point is parsed even when the path is not static, so
                // onIdentityUpdated listeners always get the requested point, while APath changes
                // only when the new flag is set.
                Desc.InstanceStuff.get(h.Value.getItem("point"), apath);
                if(isStaticAPath)
                    this.APath.copyFrom(apath);
                onIdentityUpdated?.Invoke(InfraName, isStaticAPath, apath);
                h.Property.reply(h);
            };

            Installed = true;
        }

        public void uninstall() {
            this.Installed = false;
            this.Server.Properties.getItem("instance").Get = null;
            this.Server.Properties.getItem("isAPathStatic").Get = null;
            this.Server.Properties.getItem("identity").Get = null;
            this.Server.Properties.getItem("identity").Set = null;
        }

        public void tick(int dt) {
        }

        public string InfraName { get; set; }

        public bool isStaticAPath {
            get { return Host.Host.InfraAPath.isStatic; }
            set { Host.Host.InfraAPath.isStatic = value; }
        }
        public Point APath { get { return Host.Host.InfraAPath.Point; } }
    }
}

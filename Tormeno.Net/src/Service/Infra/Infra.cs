/*
 * Roots the infrastructure tree and installs controller-driven nodes at dotted paths.
 * installDevice and installGroup build the folder chain out of InfraGroup folders, then either add
 * an InfraInstance or configure the last folder. Each then calls the controller's install and
 * registers the node in a subscription list searched by path. When a device is sieved, an
 * InfraInstance claims it if its controller's test passes. An InfraGroup creates a new Instance
 * for the device after its children decline. In both cases the controller's add supplies the
 * preset's name, title and text.
 */
using Tormeno.Net.Libs;
using System;

namespace Tormeno.Net.Service.Infra {
    public class Infra : Group, iInfraGroup {
        private readonly SubscriptionList<iControlledNode> controllers = new SubscriptionList<iControlledNode>();
        /// <summary>
        /// Given to subscribe as the collector for each node; calling it disposes the node, which
        /// for both node types drops the node and disposes its controller.
        /// </summary>
        private readonly Action<iControlledNode> controller_collector= d=> d.Dispose();
        
        public Infra(Log.iLogNode log):base(log) {
            this.Name = "Infra";
            this.DropTimeout = -1;
        }

        public override void bubbling(InfraNode sender, eInfraNodeEventID eve, iRemoteDevice stuffing) {
            // A ReSieve event is handled here by resieve, with the sender as the destination, and
            // is not passed to the base handler.
            if (eve == eInfraNodeEventID.ReSieve) resieve(sender);
            else base.bubbling(sender, eve, stuffing);
        }

        public iControlledNode getController(string path) {
            // Linear search by exact path; returns null when no controller is installed at that
            // path.
            return this.controllers.findFirst(d => d.Path == path);
        }

        public iControlledNode installDevice(string path, iInfraController ctrl) {
            if (ctrl == null) throw new ArgumentNullException("ctrl");
            // Each path can hold only one controller; installing a second one at the same path
            // throws.
            if (getController(path) != null) throw new ArgumentException("Контроллер инфраструктуры с таким путем уже установлен. path:" + path);
            // Every dotted segment becomes a folder; for example, "a.b" creates or reuses a and
            // then b inside it, and the device node goes into b.
            var parts = path.Split('.');
            var dev = createFolders(parts, 0, parts.Length,(log) => new InfraGroup(log,null)); //создаем все группы с дефолтными именами
            // The name is item plus one more than the folder's current child count; for example,
            // item3 when the folder already has two children.
            var r = new InfraInstance(Logger,ctrl) {
                Name = "item"+(dev.childCount()+1),
                Path = path
            };
            dev.addLast(r);
            // The controller is installed only after the node is already in the tree.
            r.Controller.install(this);
            this.controllers.subscribe(r, controller_collector);
            return r;
        }

        public iControlledNode installGroup(string path, iInfraController ctrl) {
            if (ctrl == null) throw new ArgumentNullException("ctrl");
            if (getController(path) != null) throw new ArgumentException("Контроллер инфраструктуры с таким путем уже установлен. path:" + path);
            var parts = path.Split('.');
            // Here the last segment is the group itself; if that folder already existed as a plain
            // Group, the cast yields null and the ArgumentException below is thrown.
            var r = createFolders(parts, 0, parts.Length, (log) => new InfraGroup(log, null)) as InfraGroup; //этим уже создаем нужную группу
            if(r==null) throw new ArgumentException("Группа инфраструктуры имеет некорректный тип. path:" + path);
            r.Path = path;
            r.Controller=ctrl;
            r.Controller.install(this);
            this.controllers.subscribe(r, controller_collector);
            return r;
        }
    }

    /// <summary>
    /// Стандартный трекер мест для группы 
    /// </summary>
    public static class InfraExtension {

        public class SimpleController : iInfraController, IDisposable {
            public SimpleController(Func<iRemoteDevice, bool> filter, Func<iRemoteDevice, Tuple<string, string, string>> installer) {
                this.Filter = filter;
                this.Installer = installer;
            }
            public Func<iRemoteDevice, bool> Filter { get; set; }
            public Func<iRemoteDevice, Tuple<string,string,string> > Installer { get; set; }
            public void install(iInfraGroup host) {}
            /// <summary>
            /// Filter is called directly, so it must be non-null whenever a device is sieved.
            /// </summary>
            public bool test(iRemoteDevice dev) {
                return Filter(dev);
            }
            public void add(iRemoteDevice dev, out string name, out string title, out string text) {
                name = null;
                title = null;
                text = null;
                // With no installer all three outputs stay null; otherwise each tuple item is
                // applied only when it is non-null.
                if (Installer == null) return;
                var t = Installer(dev);
                if (t.Item1 != null) name = t.Item1;
                if (t.Item2 != null) title = t.Item2;
                if (t.Item3 != null) text = t.Item3;
            }
            public void remove(iRemoteDevice dev) {}
            public void Dispose() {
                this.Filter = null;
                this.Installer = null;
            }
        }

        /// <summary>
        /// Wraps the two delegates in a SimpleController and installs it through the same path
        /// checks.
        /// </summary>
        public static iControlledNode installDevice(this Infra self, string path, Func<iRemoteDevice, bool> filter, Func<iRemoteDevice, Tuple<string, string, string>> installer) {
            return self.installDevice(path, new SimpleController(filter, installer));
        }
    }

    class InfraInstance : Instance, iControlledNode, IDisposable {
        public InfraInstance(Log.iLogNode log, iInfraController ctrl):base(log) {
            this.Controller = ctrl;
            this.DropTimeout = -1;
        }
        public string Path { get; set; }
        public iInfraController Controller { get; set; }
        public override InfraNode sieve(iRemoteDevice dev) {
            // A device that fails the controller test falls back to the plain Instance sieve.
            if(!this.Controller.test(dev)) return base.sieve(dev);
            string name, title, text;
            this.Controller.add(dev, out name, out title, out text);
            // Only non-null outputs from the controller overwrite the preset fields.
            this.Device = dev;
            if (name != null) this.Preset.Name = name;
            if (title != null) this.Preset.Title = title;
            if (text != null) this.Preset.Text = text;
            return this;
        }
        public override void free() {
            // The controller is told about the removal before the base free runs.
            this.Controller.remove(this.Device);
            base.free();
        }
        public void Dispose() {
            this.drop();
            this.Controller.Dispose();
        }
    }

    class InfraGroup : Group,iControlledNode, IDisposable {
        public InfraGroup(Log.iLogNode log, iInfraController ctrl) : base(log) {
            this.Controller = ctrl;
            this.DropTimeout = -1;
        }
        public string Path { get; set; }
        public iInfraController Controller { get; set; }
        public override void bubbling(InfraNode sender, eInfraNodeEventID eve, iRemoteDevice stuffing) {
            // Only ReSieve events from direct children notify the controller that the device was
            // removed, and the event still continues up the tree.
            if (Controller != null && eve == eInfraNodeEventID.ReSieve && sender.Parent==this) Controller.remove(stuffing);
            base.bubbling(sender, eve, stuffing);
        }

        public override InfraNode sieve(iRemoteDevice dev) {
            // Existing children get the first chance; the controller is asked only when all of
            // them decline, and a null controller means this group never creates items itself.
            var r = base.sieve(dev);
            if (r != null) return r;
            if (Controller == null || !Controller.test(dev)) return null;
            Instance item = new Instance(Logger);
            string name, title, text;
            Controller.add(dev, out name, out title, out text);
            if (name != null) item.Preset.Name = name;
            if (title != null) item.Preset.Title = title;
            if (text != null) item.Preset.Text = text;
            // The new item is added to the tree before the device is bound to it.
            this.addLast(item);
            item.Device = dev;
            return item;
        }

        public void Dispose() {
            this.drop();
            this.Controller.Dispose();
        }
    }
}

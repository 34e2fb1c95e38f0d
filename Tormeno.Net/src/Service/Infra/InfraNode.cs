/*
 * Base node of the infrastructure tree. Each node carries a name, title and text that a preset may
 * override, plus a glyph and a drop timeout, and raises events that travel from the sender up
 * through every parent. Subclasses decide how devices are sieved into them and how they are
 * inspected, dropped, freed and ticked. Node IDs come from a static counter, so they increase in
 * construction order.
 */
using Tormeno.Net.Desc.Attribute;
using Tormeno.Net.Libs;
using Tormeno.Net.Log;
using Tormeno.Net.Gears;

namespace Tormeno.Net.Service.Infra {
    public abstract class InfraNode : Node<InfraNode>, iLogger {
        static InfraNode() {
            id_count = 0;
        }
        public InfraNode(iLogNode log, PredefinedAttribute preset = null) : base(null) {
            Logger = log;
            Preset = preset;
            Value = this;
            DropTimeout = DropTimeoutInMilliseconds;
            Glyph = Infrastructure.DefaultDeviceGlyph;
            // IDs run 0, 1, 2 and so on across all nodes in the process; each is set once here
            // from a counter that only increments.
            NodeID = id_count++;

        }
        const int DropTimeoutInMilliseconds = 15000;
        private string name;
        private string title;
        private string text;
        private static long id_count;
        public long NodeID { get; }

        public abstract bool isInstance { get; }

        public event InfraNodeEvent onEvent;

        public PredefinedAttribute Preset { get; set; }

        public string Name
        {
            // A non-null preset value wins, and the setter changes only the fallback field. With a
            // preset Name of "Hall", assigning Name still leaves the getter returning "Hall".
            get => Preset?.Name ?? name;
            set => name = value;
        }

        public string Title
        {
            get => Preset?.Title ?? title;
            set => title = value;
        }

        public string Text
        {
            get => Preset?.Text ?? text;
            set => text = value;
        }

        public virtual string DisplayName => Title ?? Name;

        public Glyph Glyph { get; set; }

        public int DropTimeout { get; set; }

        public abstract InfraNode sieve(iRemoteDevice dev);

        public virtual void bubbling(InfraNode sender, eInfraNodeEventID eve, iRemoteDevice stuffing) {
            onEvent?.Invoke(sender, eve, stuffing);
            // The original sender is passed up unchanged, so each ancestor sees the node where the
            // event began.
            Parent?.Value.bubbling(sender, eve, stuffing);
        }

        public abstract void inspect(iInfraObserver obs);

        public abstract void drop();

        public abstract void free();

        public abstract void tick(int dt);

        /// <summary>
        /// The loop ends only because each child's drop detaches it from this node, as
        /// Instance.drop does through dettach.
        /// </summary>
        public virtual void dropChild() {
            while (Child != null) Child.Value.drop();
        }

        public InfraNode getChild(string name_) {
            for (var ptr = Child; ptr != null; ptr = ptr.Next) if (ptr.Value.Name == name_) return ptr.Value;
            return null;
        }

        public iLogNode Logger { get; private set; }

        public override string ToString() {
            return Name + " - " + (DisplayName ?? string.Empty);
        }

        public string FullName
        {
            get
            {
                var ret = new System.Text.StringBuilder();
                fullName(ret);
                return ret.ToString();
            }
        }

        /// <summary>
        /// Recurses to the root first, so names come out outermost first with dots between them,
        /// for example "Infrastructure.Layout.Hall"; no dot is added while the builder is still
        /// empty.
        /// </summary>
        private void fullName(System.Text.StringBuilder sb) {
            if (Parent != null) Parent.Value.fullName(sb);
            if (sb.Length != 0) sb.Append('.');
            sb.Append(Name);
        }
    }
}

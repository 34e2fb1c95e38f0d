/*
 * Runs diagnostics for one symbol. load builds a DiagSymbolNode tree from the symbol through the
 * symbol library and initialises it against the device library; link attribute errors go to
 * ExceptionLog. start and stop pass a DiagnosticService down the tree, so that nodes with links
 * subscribe to their devices. The global ticker drives Root.tick in 100 ms steps, which recomputes
 * changed nodes. Nodes report state changes back through _nodeChanged, which raises onChanged.
 * Dispose detaches the ticker handler and stops a running collection.
 */
namespace Tormeno.Net.Service.Diag
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Tormeno.Net.Desc.DSL.Symbol;
    using Tormeno.Net.Libs;

    public class DiagSymbol : iExceptionLogger<Exception>, IDisposable
    {
        /// <summary>
        /// Holds the milliseconds collected from the ticker since the last node tick.
        /// </summary>
        private int timer_100ms;
        private     DiagSymbol(SymbolLibrary symbol_lib, Library diag_lib)
        {
            ExceptionLog = new ExceptionLog();
            SymbolLibrary = symbol_lib;
            DiagLibrary = diag_lib;
            SymbolContextNetPathVariableName = "net_path";
            IsRunning = false;
            // The handler is attached before load runs. If load throws, the public constructor
            // therefore detaches it again before rethrowing.
            NetManager.Instance.Ticker.TickEvent += onTick;
        }

        public      DiagSymbol(SymbolLibrary symbol_lib, Library diag_lib, iSymbol symbol, string path_origin):this(symbol_lib, diag_lib)
        {
            NetPathOrigin = path_origin;
            try {
                load(symbol);
            } catch {
                NetManager.Instance.Ticker.TickEvent -= onTick;
                throw;
            }
        }

        public void Dispose()
        {
            NetManager.Instance.Ticker.TickEvent -= onTick;
            if (Service != null)
                stop();
        }

        public SymbolLibrary SymbolLibrary {
            get;
        }

        public Library DiagLibrary {
            get; // Каталог устройств диагностики
        }

        public iSymbol Symbol {
            get; private set;
        }

        public DiagSymbolNode Root {
            get; private set;
        }

        private List<iDiagDevice> devices = new List<iDiagDevice>();

        public DiagnosticService Service {
            get; private set;
        }

        public bool IsRunning {
            get; private set;
        }

        /// <summary>
        /// Returns one device per distinct NetPath, taken from the first node in flatten order.
        /// Nodes whose NetPath is null are skipped.
        /// </summary>
        public static List<iDiagDevice> buildDevicesList(DiagSymbol sym)
        {
            var res = new List<iDiagDevice>();

            var hs = new HashSet<string>();


            foreach (var n in sym.Root.flatten()) {
                var nn = n as DiagSymbolNode;

                if (!hs.Contains(nn.NetPath) && nn.NetPath != null) {
                    hs.Add(nn.NetPath);
                    res.Add(nn.DeviceInstance);
                }
            }

            return res;
        }

        /// <summary>
        /// This is the name of the context variable whose value each node appends to NetPathOrigin
        /// when it builds its NetPath.
        /// </summary>
        public String SymbolContextNetPathVariableName {
            get; set;
        }

        public String NetPathOrigin {
            get; private set;
        }

        public void start(DiagnosticService svc)
        {
            // Calling start twice without stop in between throws. stop can be called at any time
            // and also resets IsRunning.
            if (IsRunning)
                throw new Exception("Сбор диагностики уже запущен");

            Service = svc;

            Root?.start(this, svc);

            IsRunning = true;
        }

        public void stop()
        {
            Root?.stop();
            Service = null;
            IsRunning = false;
        }

        public event Action<DiagSymbol, DiagSymbolNode> onChanged;

        public void _nodeChanged(DiagSymbolNode node)
        {
            onChanged?.Invoke(this, node);
        }

        private void load(iSymbol symbol)
        {
            if (symbol == null)
                throw new ArgumentNullException(nameof(symbol));

            Symbol = symbol;
#pragma warning disable RECS0165 // Asynchronous methods should return a Task instead of void
            var inst = new SymbolInstantiator<DiagSymbolNode>(SymbolLibrary, type => new DiagSymbolNode(type));
#pragma warning restore RECS0165 // Asynchronous methods should return a Task instead of void
            // The instantiator creates a DiagSymbolNode for each symbol node. init must run
            // afterwards, because links, VID and poll time are set only there.
            Root = inst.instantiate(symbol, null as Dictionary<string, string>);

            Root.init(this);
        }


        public iExceptionLog<Exception> ExceptionLog {
            get;
            private set;
        }

        private void onTick(int dt)
        {
            timer_100ms += dt;

            // Only one 100 ms tick runs per call. For example, dt 30 four times gives 120, which
            // ticks once and keeps 20. A single dt of 250 ticks once and keeps 150 for the next
            // call.
            if (timer_100ms >= 100) {
                timer_100ms -= 100;

                Root.tick(100);
            }
        }

        public void debugTrace(TextWriter dst)
        {
            var pp = new PrettyPrinter(dst);

            foreach (var i in Root.flatten()) {
                var inst = i as DiagSymbolNode;

                pp.begin($"{i.getFullName('.')}: {inst.State} {(inst.Disabled ? "Disabled" : "")}", true);

                foreach (var l in inst.Links) {
                    pp.write($"{l.Type.FullName}: {l.State} {(l.Disabled ? "Disabled" : "")} {(l.Online ? String.Empty : "Offline")} ");

                    if (l.Value != null)
                        pp.write($"value: {l.Value.ToString()}");

                    // The mapper is printed only when its IsOne is false.
                    if (!l.Mapper.IsOne)
                        pp.write($"Mapper: {l.Mapper.ToString()}");
                }

                pp.end(null);
            }
        }
    }
}

/*
 * Connects one diagnostic symbol node to a cause description and, while subscribed, to the live
 * cause instance taken from a device Map. With no instance attached, the state properties fall
 * back to Unknown, not disabled and offline. Each change of the instance is passed to onChanged
 * listeners and to the host node.
 */
namespace Tormeno.Net.Service.Diag
{
    using System;
    using Libs;
    using Tormeno.Net.Desc;


    // Связь диагностического символа и источника диагностики
    public class DiagLink : iNamed, iDiagState
    {
        public      DiagLink(DiagSymbolNode host, Model.Cause c)
        {
            this.Host = host;
            this.Type = c;
            // The UID joins the host's full name with the cause's full name, using "_unknown" for
            // a null cause. DiagSymbolNode.init rejects a second link with the same UID on one
            // node.
            this.UID  = Host.FullName + "." + (c?.FullName ?? "_unknown");
            // This is the default mapper. DiagSymbolNode.init replaces it when the attribute gives
            // a mapper table.
            Mapper    = StateMapper.make();
        }

        public DiagSymbolNode Host {
            get; private set;
        }

        public Model.Cause Type {
            get; set;
        }

        public CauseInstance Instance {
            get; set;
        }

        public string Name {
            get {
                return this.Type?.Name;
            }
        }

        public bool Disabled {
            get { return Instance != null && Instance.Disabled; }
        }

        public eCauseState State {
            get {
                if (Instance != null)
                    return Instance.State;

                return eCauseState.Unknown;
            }
        }

        public Desc.Instance Value {
            get { return Instance?.Value; }
        }

        public bool Online {
            get { return Instance?.Online ?? false; }
        }

        public event Action<DiagLink> onChanged;

        public void subscribe(Map map)
        {
            // The old handler is dropped first, so a repeated subscribe does not attach the
            // handler twice. Instance stays null when the map has no instance for Type.
            if (Instance != null)
                unsubscribe();

            Instance = map.getCause(Type);
            if (Instance != null) {
                Instance.onChanged += onChangedHandler;
            }
        }

        public void unsubscribe()
        {
            if (Instance != null)
                Instance.onChanged -= onChangedHandler;

            Instance = null;
        }

        private void onChangedHandler(iCauseInstance iCauseInstance)
        {
            onChanged?.Invoke(this);
            // The host only marks itself dirty here. Its state is recomputed on its next tick.
            Host.linkUpdated(this);
        }

        public StateMapper Mapper {
            get; set;
        }

        public string UID {
            get; set;
        }
    }
}

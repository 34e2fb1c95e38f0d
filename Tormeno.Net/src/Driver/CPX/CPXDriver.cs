/*
 * Bridges an in-memory Complex to the server front end. install binds the items, param and complex
 * getters and setters and the reset and reboot methods to handlers that serialize or load that
 * Complex, and uninstall unbinds them. Every set and every reset raises onChange, while reboot
 * only calls onReboot. The Complex can also be filled through init, either from another Complex or
 * from a profile looked up by CID.
 */
using Tormeno.Net.Desc;
using Tormeno.Net.Desc.Profile;
using Tormeno.Net.FrontEnd;
using System;

namespace Tormeno.Net.Driver.CPX
{
    class CPXDriver : iDriver, iSyncObject, iCPX
    {

        public CPXDriver()
        {
            Complex = new CPX.Complex();
        }

        public Complex Complex { get; private set; }

        /// <summary>
        /// Copies data into the owned Complex rather than keeping the reference, and pushes its CID
        /// to the host card narrowed to 16 bits, so Host must already be set when data is non-null.
        /// A null data leaves the Complex unchanged. Returns true in every case and marks the
        /// driver initialised.
        /// </summary>
        public bool init(Complex data)
        {
            bool res = true;

            if (data != null)
            {
                Complex.copyFrom(data);
                Host.Host.Card.CID = (UInt16)data.CID; 
            }

            Initialised = res;
            return res;
        }

        /// <summary>
        /// Resolves the profile by CID and delegates to init(Complex). A missing profile or any
        /// exception, including one thrown inside that init, is logged and gives false without
        /// changing Initialised.
        /// </summary>
        public bool init(int cid)
        {
            ComplexProfileManager manager = ProfileManager.Instance.getProfile<ComplexProfileManager>();

            try
            {
                ComplexProfile profile = manager.getByCID(cid);
                if (profile == null)
                {
                    Host.Logger.write(this, eLogType.Error, "ComplexProfile with CID:" + cid + " not found");
                    return false;
                }
                return init(profile.Data);
            }
            catch (Exception ex)
            {
                Host.Logger.write(this, eLogType.Error, "ComplexProfile with CID:" + cid + " exception:" + ex.ToString());
            }
            return false;
        }


        #region iDriver

        public int Version { get { return 0; } }
        public int InterfaceID { get { return WellKnownStuff.getInterfaceID(WellKnownInterface.Cpx); } }
        public iDriverManager Host { get; private set; }
        public bool Installed { get; private set; }
        public bool Initialised { get; private set; }        
        public FrontEnd.iServerInterface Server { get; private set; }
        public Action<iCPX> onReboot { get; set; }

        /// <summary>
        /// Host and Server are assigned before initiator runs, so the initiator may call init,
        /// which needs Host.
        /// </summary>
        public void install(iDriverManager host, iServerInterface server, Func<iDriver, bool> initiator)
        {
            Host = host;
            Server = server;
            initiator(this);

            // Each Get serializes the current Complex into the handle value and replies.
            // Complex.save picks what to write from the value's class name, so all three
            // properties can share one handler body.
            Server.Properties.getItem("items").Get = delegate (iServerPropertyHandle h)
            {
                Complex.save(h.Value);
                h.Property.reply(h);
            };

            // The reply is sent before onChange is raised, so listeners run after the caller
            // already has its answer and see the loaded state.
            Server.Properties.getItem("items").Set = delegate (iServerPropertyHandle h)
            {
                Complex.load(h.Value);
                h.Property.reply(h);
                update();
            };

            Server.Properties.getItem("param").Get = delegate (iServerPropertyHandle h)
            {
                Complex.save(h.Value);
                h.Property.reply(h);
            };

            Server.Properties.getItem("param").Set = delegate (iServerPropertyHandle h)
            {
                Complex.load(h.Value);
                h.Property.reply(h);
                update();
            };

            Server.Properties.getItem("complex").Get = delegate (iServerPropertyHandle h)
            {
                Complex.save(h.Value);
                h.Property.reply(h);
            };

            Server.Properties.getItem("complex").Set = delegate (iServerPropertyHandle h)
            {
                Complex.load(h.Value);
                h.Property.reply(h);
                update();
            };

            // Clearing also resets CID to 0, and it notifies listeners the same way a set does.
            Server.Methods.getItem("reset").Call = delegate (iServerMethodHandle h)
            {
                Complex.clear();
                h.Method.reply(h);
                update();
            };

            // Leaves the Complex untouched and raises no onChange.
            Server.Methods.getItem("reboot").Call = delegate (iServerMethodHandle h)
            {
                if (onReboot != null) onReboot(this);
                h.Method.reply(h);
            };

            Installed = true;
        }


        /// <summary>
        /// Nulls the same handlers that install bound, leaving Host and Server assigned.
        /// </summary>
        public void uninstall()
        {
            Installed = false;
            Server.Properties.getItem("items").Get = null;
            Server.Properties.getItem("items").Set = null;
            Server.Properties.getItem("param").Get = null;
            Server.Properties.getItem("param").Set = null;
            Server.Properties.getItem("complex").Get = null;
            Server.Properties.getItem("complex").Set = null;
            Server.Methods.getItem("reset").Call = null;
            Server.Methods.getItem("reboot").Call = null;
        }

        public void tick(int dt)
        {
        }

        #endregion

        #region iCPX

        /// <summary>
        /// Raised through update after every server set or reset.
        /// </summary>
        public event Action<iCPX> onChange;

        #endregion

        #region privat

        private void update()
        {
            if (onChange != null) onChange(this);
        }

        public override string ToString()
        {
            return "CpxDriver";
        }

        #endregion
    }
}

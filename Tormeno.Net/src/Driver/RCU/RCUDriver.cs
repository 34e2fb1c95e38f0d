/*
 * Serves the remote complex-control interface. install points the server's ComplexID and Status
 * property hooks and its control and changeMode method hooks at this object, and uninstall clears
 * the same hooks. Each handler fills the request handle and replies at once. Status, commands and
 * mode changes go to the onGetStatus, onCommand and onMode callbacks, which are called without
 * null checks and must be set before requests arrive, while ComplexID is only stored.
 */
using Tormeno.Net.Desc;
using Tormeno.Net.FrontEnd;

using System;

namespace Tormeno.Net.Driver.RCU
{
    public class RCUDriver: iDriver, iRCUServer
    {
        public RCUDriver() {
        }

        #region iRCUServer
        public string ComplexID { get; set; }
        public Func<iRCUServer, ComplexStatus.eMode, bool> onMode { get; set; }
        public Func<iRCUServer, eCommand, bool> onCommand { get; set; }
        public Func<iRCUServer, ComplexStatus> onGetStatus { get; set; }
        #endregion

        #region iDriver
        public int Version => 0;
        public int InterfaceID => WellKnownStuff.getInterfaceID(WellKnownInterface.RCU_C);
        public iDriverManager Host { get; private set; }
        public bool Installed { get; private set; }
        public bool Initialised { get; private set; }
        public iServerInterface Server { get; private set; }

        /// <summary>
        /// Calls the initiator with this driver before binding the hooks; Installed becomes true
        /// only after all five are bound.
        /// </summary>
        public void install(iDriverManager host, iServerInterface server, Func<iDriver, bool> initiator) {
            Host = host;
            Server = server;
            initiator(this);
            Server.Properties.getItem("ComplexID").Set = set_complexID;
            Server.Properties.getItem("ComplexID").Get = get_complexID;
            Server.Properties.getItem("Status").Get = get_status;
            Server.Methods.getItem("control").Call = call_control;
            Server.Methods.getItem("changeMode").Call = call_changeMode;
            Installed = true;
        }
        public void uninstall() {
            Installed = false;
            Server.Properties.getItem("ComplexID").Set = null;
            Server.Properties.getItem("ComplexID").Get = null;
            Server.Properties.getItem("Status").Get = null;
            Server.Methods.getItem("control").Call = null;
            Server.Methods.getItem("changeMode").Call = null;
        }
        public void tick(int dt) {
        }
        #endregion iDriver
        #region internal
        private void set_complexID(iServerPropertyHandle h)
        {
            ComplexID = h.Value.Value;
            h.Property.reply(h);
        }
        private void get_complexID(iServerPropertyHandle h)
        {
            h.Value.Value = ComplexID;
            h.Property.reply(h);
        }
        private void get_status(iServerPropertyHandle h)
        {
            onGetStatus(this).save(h.Value);
            h.Property.reply(h);
        }
        private void call_control(iServerMethodHandle h)
        {
            // The cmd argument is cast through int to eCommand, so enum order defines the wire
            // values. True is returned as 1, which RCUClient.controlReply treats as Ok, and false
            // as 0.
            var ret = onCommand(this, (eCommand)(int)h.Args["cmd"].Value);
            h.RetValue.Value = ret ? 1 : 0;
            h.Method.reply(h);
        }
        private void call_changeMode(iServerMethodHandle h)
        {
            var ret = onMode(this, (ComplexStatus.eMode)(int)h.Args["mode"].Value);
            h.RetValue.Value = ret ? 1 : 0;
            h.Method.reply(h);
        }

        public override string ToString() {
           return "RCUServerDriver";
        }
        #endregion internal
    }
}

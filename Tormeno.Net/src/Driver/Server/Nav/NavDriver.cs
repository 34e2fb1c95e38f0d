/*
 * Driver that exposes navigation data through the server properties "Info" and "ChannelsTable" and
 * the method "pollPeleng". install stores the host and server, runs the optional initiator with
 * this driver, and then attaches handlers. The handlers read the providers only when a request
 * arrives, so providers can be set or replaced after install. A handler replies ItemNotImplemented
 * when its provider is null. uninstall detaches the handlers, and tick does nothing.
 */
using System;
using Tormeno.Net.Driver.RCU;
using Tormeno.Net.Desc;
using Tormeno.Net.FrontEnd;

namespace Tormeno.Net.Driver.Server.Nav{

// -----------------------------------------------------------------

public class NavDriver : iDriver, iSyncObject, iNavDriver
{
    public iReceiverInfo InfoProvider  { get; set; }
    public iPelengProvider PelengProvider { get; set; }

    public System.Collections.Generic.IEnumerable<ChannelTableItem> ChannelTableProvider { get; set; }

    public NavDriver()
	{
	}

    public int Version  { get { return 0; } }
    public int InterfaceID { get { return WellKnownStuff.getInterfaceID(WellKnownInterface.Nav); } }
    public iDriverManager Host { get; private set; }
    public bool Installed { get; private set; }
    public bool Initialised { get; private set; }
    public iServerInterface Server { get; private set; }

    public void install(iDriverManager host, iServerInterface  server, Func<iDriver, bool> initiator)
    {
        Host = host;
        Server = server;

        // The initiator runs before the handlers are attached, which lets it bind the providers;
        // its bool result is ignored.
        if (initiator != null) initiator(this);

        Server.Properties. getItem("Info"). Get =  new Action<Tormeno.Net.FrontEnd.iServerPropertyHandle>((h) =>
        {
            var  res =  eURBResultCode.Ok;

            if (InfoProvider == null) res = eURBResultCode.ItemNotImplemented;
            else
            {
                h.Value.Value.vid = InfoProvider.VID;
                h.Value.Value.peleng_interface_version =  InfoProvider.PelengInterfaceVersion;
                h.Value.Value.straw =  InfoProvider.Straw;
            }

            // reply(h, code) sends the code alone: the value goes only with reply(h).
            if (res == eURBResultCode.Ok) h.Property.reply( h); else h.Property.reply( h, res);
        });

        Server.Properties. getItem("ChannelsTable"). Get = new Action<Tormeno.Net.FrontEnd.iServerPropertyHandle>((h) =>
        {            
            var res = eURBResultCode.Ok;

            if (ChannelTableProvider == null) res = eURBResultCode.ItemNotImplemented;
            else
            {                   
                // Each channel becomes one new array element holding its channel_id and freq.
                foreach ( var c in ChannelTableProvider)
                {
                    var  cc = InstanceStuff.asArray( h.Value). add();

                    cc.getItem("channel_id").Value  =  c.ChannelID;
                    cc.getItem("freq").Value  = c.Frequency;
                }
            }

            if (res == eURBResultCode.Ok) h.Property.reply( h); else h.Property.reply( h, res);
        });

        Server.Methods. getItem("pollPeleng"). Call = new Action<iServerMethodHandle>((h) =>
        {
            var  res =  eURBResultCode.Ok;

            if ( PelengProvider == null) res = eURBResultCode.ItemNotImplemented;
            else
            {
                h.RetValue.getItem("rating").Value = (int)PelengProvider.Rating;
                h.RetValue.getItem("state").Value = (int)PelengProvider.State;

                // Enumerating poll() here drains the provider's queue when the provider is
                // PelengFountain.
                foreach ( var p in PelengProvider.poll())
                {
                    var  pp = InstanceStuff.asArray( h.RetValue.getItem("pelengs")). add();

                    pp.getItem("angle").Value = angle2code(p.angle);
                    pp.getItem("channel").Value = p.channel;
                    pp.getItem("frequency").Value = p.frequency;
                    pp.getItem("level").Value = p.level;
                }
            }

            if (res == eURBResultCode.Ok) h.Method.reply( h); else h.Method.reply( h, res);
        });

        this.Installed = true;
    }

    public void uninstall()
    {
        this.Installed = false;

        // Relies on install having set Server.
        Server.Properties.  getItem("Info"). Get = null;
        Server.Properties.  getItem("ChannelsTable"). Get = null;
        Server.Methods.  getItem("pollPeleng"). Call = null;
    }

     public void tick(int  dt)
     {
     }

    /// <summary>
    /// Wraps the angle into [0,360) and converts it to truncated hundredths of a degree. For
    /// example, -90.5 becomes 269.5 and then 26950, and 370 becomes 10 and then 1000.
    /// </summary>
    private int angle2code(float  angle)
    {
        float angl = angle % 360;

        if ( angl < 0) angl = angl + 360;

        return (int)(angl * 100); 
    }
}

// -----------------------------------------------------------------

}

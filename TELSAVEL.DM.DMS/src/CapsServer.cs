/*
 * Serves a single "get" method for a server interface. install records the host and server, runs
 * the optional initiator, then attaches a handler that reads an integer "key" argument, passes it
 * to CapsDataProvider and replies with a result code and, on success, a value. uninstall detaches
 * that handler and relies on Server having been set by install. tick does nothing.
 */
using System;

using Tormeno.Net;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Driver;
using Tormeno.Net.Log;
using Tormeno.Net.Desc;
using Tormeno.Net.Gears;

namespace TELSAVEL.DM.DMS
{
    public class CapsServer : iDriver, iSyncObject
    {
	public enum eResultCode
	{
	    /// <summary>
	    /// Numbering follows declaration order, so Ok is 0; the get handler compares the provider's
	    /// key with Ok as integers and sends that integer as rc, so reordering changes the codes
	    /// clients see.
	    /// </summary>
	    Ok, Empty, UnknownKey, ValueToLooong, ValueWrongFormat, ReadOnlyValue, AccessDenied, NotApplicable 
	}

        public CapsServer(DM dm)
        {
            DM = dm;
        }

        public DM DM
        {
            get;
        }

        public int Version
        {
            get
            {
                return 1;
            }
        }
        public int InterfaceID
        {
            get
            {
                return WellKnownStuff.getInterfaceID(WellKnownInterface.Caps);
            }
        }

        public iServerInterface Server
        {
            get; private set;
        }

        public iDriverManager Host
        {
            get; private set;
        }

        public bool Installed
        {
            get; private set;
        }

        public bool Initialised
        {
            get; private set;
        }

        public iLogNode Logger
        {
            get;
        }

        public void install(iDriverManager host, iServerInterface server, Func<iDriver, bool> initiator)
        {
            Host = host;
            Server = server;
            if (initiator != null)
            {
                initiator(this);
            }
            Server.Methods.getItem("get").Call = h =>
                {
                    // Checked on every call, so a provider set after install is still picked up.
                    if (DM.Dependencies.CapsDataProvider == null)
                    {
                        h.Method.reply(h, eURBResultCode.ItemNotImplemented);
                        return;
                    }
                    int key = (int)(dynamic)((Instance)h.Args).getItem("key").Value;
                    try
                    {
                        var res = DM.Dependencies.CapsDataProvider(key);
                        h.RetValue.Value.rc = (int)res.Key;
                        // Only a successful result fills value; any other code is replied with rc
                        // alone.
                        if ((int)res.Key == (int)eResultCode.Ok)
                        {
                            h.RetValue.Value.value = res.Value;
                        }
                        h.Method.reply(h);
                    }
                    catch (Exception)
                    {
                        h.Method.reply(h, eURBResultCode.UnknownUrbError);
                    }
                };
            
        }

        public void uninstall()
        {
            Server.Methods.getItem("get").Call = null;
        }

        public void tick(int dt)
        {
            
        }
    }
}

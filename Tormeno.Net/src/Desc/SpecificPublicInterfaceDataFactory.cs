/*
 * Creates empty method arguments, return values, property values and event arguments for one
 * interface, taken once from the library's abstract device at construction. Each call looks the
 * element up by eid in a per-kind cache, falls back to the interface's method, property or event
 * list, and caches only elements that were found. The vid argument takes no part in any lookup, so
 * every device gets the same element descriptions.
 */
using System;
using System.Collections.Generic;
using Tormeno;
using Tormeno.UDDB.Libs;
using Tormeno.Net.Libs;

namespace Tormeno.Net.Desc
{
    public class SpecificPublicInterfaceDataFactory : iDataFactory
    {
        public int InterfaceID {
            get;
            private set;
        }

        public DeviceLibrary Library
        {
            get;
            private set;
        }

        public iInterface Interface
        {
            get; private set;
        }

        /// <summary>
        /// Separate caches per element kind keep a method and a property with the same eid from
        /// overwriting each other.
        /// </summary>
        Dictionary<int, iMethod> m_cache;
        Dictionary<int, iProperty> p_cache;
        Dictionary<int, iEvent> e_cache;

        public SpecificPublicInterfaceDataFactory(int interface_id, DeviceLibrary lib)
        {
            this.InterfaceID = interface_id;
            this.Library = lib;
            // The interface is fixed here; resetCache clears only the element caches and never
            // resolves it again.
            this.Interface = this.Library.getDevice(WellKnownStuff.getDeviceVid(WellKnownDevice.AbstractDevice)).getInterface(interface_id);


            this.m_cache = new Dictionary<int, iMethod>();
            this.p_cache = new Dictionary<int, iProperty>();
            this.e_cache = new Dictionary<int, iEvent>();
        }

        public void resetCache()
        {
            this.m_cache.Clear();
            this.p_cache.Clear();
            this.e_cache.Clear();
        }

        /// <summary>
        /// On success, ret_value is a fresh instance of the method's return type and args is a new
        /// Tuple over its argument list. An unknown eid leaves both null, returns false and caches
        /// nothing.
        /// </summary>
        public bool instantiateMethod(int vid, int eid, out Tuple args, out Instance ret_value)
        {
            ret_value = null; args = null;
            iMethod m;

            int hash = eid;
            if (!m_cache.TryGetValue(hash, out m)) {
                m = this.Interface.Methods.getItem(eid);
                if (m == null) return false;
                m_cache.Add(hash, m);
            }
            ret_value = m.RetType.instantiate();
            args = new Tuple(m.Args);
            return true;
        }

        public bool instantiateMethodRetValue(int vid, int eid, out Instance method_ret_value)
        {
            method_ret_value = null;
            iMethod m;
            int hash = eid;
            if (!m_cache.TryGetValue(hash, out m)) {
                m = this.Interface.Methods.getItem(eid);
                if (m == null) return false;
                m_cache.Add(hash, m);
            }
            method_ret_value = m.RetType.instantiate();
            return true;
        }

        public bool instantiateMethodArgs(int vid, int eid, out Tuple method_args)
        {
            method_args = null;
            iMethod m;
            int hash = eid;
            if (!m_cache.TryGetValue(hash, out m)) {
                m = this.Interface.Methods.getItem(eid);
                if (m == null) return false;
                m_cache.Add(hash, m);
            }
            method_args = new Tuple(m.Args);
            return true;
        }

        /// <summary>
        /// The descriptor may come from the cache, but the value is always a new instance of the
        /// property's type.
        /// </summary>
        public bool instantiatePropertyValue(int vid, int eid, out Instance value)
        {
            value = null;
            iProperty m;
            int hash = eid;
            if (!p_cache.TryGetValue(hash, out m)) {
                m = this.Interface.Properties.getItem(eid);
                if (m == null) return false;
                p_cache.Add(hash, m);
            }
            value = m.Type.instantiate();
            return true;
        }

        /// <summary>
        /// Works like the method lookup, but uses the event list and cache; only the argument Tuple
        /// is built.
        /// </summary>
        public bool instantiateEventArgs(int vid, int eid, out Tuple event_args)
        {
            event_args = null;
            iEvent m;
            int hash = eid;
            if (!e_cache.TryGetValue(hash, out m)) {
                m = this.Interface.Events.getItem(eid);
                if (m == null) return false;
                e_cache.Add(hash, m);
            }
            event_args = new Tuple(m.Args);
            return true;
        }

    }
}

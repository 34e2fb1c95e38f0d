/*
 * Two iDataFactory implementations create empty method arguments, return values, property values
 * and event arguments for one interface ID. Both resolve the element through DeviceLibrary by
 * device VID and element ID. PublicInterfaceDataFactory caches resolved elements per kind under a
 * key built from vid and eid. InterfaceDataFactory asks the library on every call and holds only
 * its library and interface ID. In both, an element that cannot be found gives false with null
 * outputs.
 */
using System;
using System.Collections.Generic;
using Tormeno.UDDB;
using Tormeno.UDDB.Libs;
using Tormeno;

namespace Tormeno.Net.Desc
{
    public class PublicInterfaceDataFactory : iDataFactory
    {
        public int InterfaceID
        {
            get; private set;
        }

        public DeviceLibrary Library
        {
            get; private set;
        }

        /// <summary>
        /// Separate maps per element kind, so a method and an event under the same key do not
        /// collide; entries live until resetCache.
        /// </summary>
        Dictionary<int, iMethod> m_cache;
        Dictionary<int, iProperty> p_cache;
        Dictionary<int, iEvent> e_cache;

        public PublicInterfaceDataFactory(int interface_id, DeviceLibrary lib)
        {
            this.InterfaceID = interface_id;
            this.Library = lib;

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

        public bool instantiateMethod(int vid, int eid, out Tuple args, out Instance ret_value)
        {
            ret_value = null; args = null;
            iMethod m;
            int hash = PublicInterfaceDataFactory.hash(vid, eid);
            // Failed lookups are not cached, so a later call with the same key asks the library
            // again.
            if (!m_cache.TryGetValue(hash, out m)) {
                m = this.Library.getMethod(vid, this.InterfaceID, eid);
                if (m == null) return false;
                m_cache.Add(hash, m);
            }
            // Fresh return value and argument Tuple objects are built on every call, even on a
            // cache hit; only the element description is reused.
            ret_value = m.RetType.instantiate();
            args = new Tuple(m.Args);
            return true;
        }

        public bool instantiateMethodRetValue(int vid, int eid, out Instance method_ret_value)
        {
            method_ret_value = null;
            iMethod m;
            int hash = PublicInterfaceDataFactory.hash(vid, eid);
            if (!m_cache.TryGetValue(hash, out m)) {
                m = this.Library.getMethod(vid, this.InterfaceID, eid);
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
            int hash = PublicInterfaceDataFactory.hash(vid, eid);
            if (!m_cache.TryGetValue(hash, out m)) {
                m = this.Library.getMethod(vid, this.InterfaceID, eid);
                if (m == null) return false;
                m_cache.Add(hash, m);
            }
            method_args = new Tuple(m.Args);
            return true;
        }

        public bool instantiatePropertyValue(int vid, int eid, out Instance value)
        {
            value = null;
            iProperty m;
            int hash = PublicInterfaceDataFactory.hash(vid, eid);
            if (!p_cache.TryGetValue(hash, out m)) {
                m = this.Library.getProperty(vid, this.InterfaceID, eid);
                if (m == null) return false;
                p_cache.Add(hash, m);
            }
            value = m.Type.instantiate();
            return true;
        }

        public bool instantiateEventArgs(int vid, int eid, out Tuple event_args)
        {
            event_args = null;
            iEvent m;
            int hash = PublicInterfaceDataFactory.hash(vid, eid);
            if (!e_cache.TryGetValue(hash, out m)) {
                m = this.Library.getEvent(vid, this.InterfaceID, eid);
                if (m == null) return false;
                e_cache.Add(hash, m);
            }
            event_args = new Tuple(m.Args);
            return true;
        }

        /// <summary>
        /// Puts vid above the low byte of eid; for example, vid 3 and eid 7 give 0x307 = 775. Keys
        /// are distinct only while eid stays within 0–255, because higher bits of eid are masked
        /// off.
        /// </summary>
        static int hash(int vid, int eid)
        {
            return ((vid << 8) | (eid & 0xff));
        }
    }


    public class InterfaceDataFactory : iDataFactory
    {
        public InterfaceDataFactory(DeviceLibrary lib, int interface_id)
        {
            this.Library = lib;
            this.InterfaceID = interface_id;
        }

        public int InterfaceID
        {
            get; private set;
        }

        public DeviceLibrary Library
        {
            get; private set;
        }

        /// <summary>
        /// Nothing is cached here, so there is nothing to clear.
        /// </summary>
        public void resetCache()
        {
        }

        /// <summary>
        /// Each call repeats the full library lookup of device, interface and element.
        /// </summary>
        public bool instantiateMethod(int vid, int eid, out Tuple args, out Instance ret_value)
        {
            ret_value = null; args = null;
            iMethod m;
            m = this.Library.getMethod(vid, this.InterfaceID, eid);
            if (m == null)
                return false;
            ret_value = m.RetType.instantiate();
            args = new Tuple(m.Args);
            return true;
        }

        public bool instantiateMethodRetValue(int vid, int eid, out Instance method_ret_value)
        {
            method_ret_value = null;
            iMethod m;
            m = this.Library.getMethod(vid, this.InterfaceID, eid);
            if (m == null) return false;
            method_ret_value = m.RetType.instantiate();
            return true;
        }

        public bool instantiateMethodArgs(int vid, int eid, out Tuple method_args)
        {
            method_args = null;
            iMethod m;
            m = this.Library.getMethod(vid, this.InterfaceID, eid);
            if (m == null) return false;
            method_args = new Tuple(m.Args);
            return true;
        }

        public bool instantiatePropertyValue(int vid, int eid, out Instance value)
        {
            value = null;
            iProperty m;
            m = this.Library.getProperty(vid, this.InterfaceID, eid);
            if (m == null) return false;
            value = m.Type.instantiate();
            return true;
        }

        public bool instantiateEventArgs(int vid, int eid, out Tuple event_args)
        {
            event_args = null;
            iEvent m;
            m = this.Library.getEvent(vid, this.InterfaceID, eid);
            if (m == null) return false;
            event_args = new Tuple(m.Args);
            return true;
        }
    }
}

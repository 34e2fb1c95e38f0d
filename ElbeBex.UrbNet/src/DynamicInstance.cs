/*
 * Lets C# dynamic code read and write the named members and array elements of a wrapped Instance.
 * Reads through TryGetMember and TryGetIndex turn integer, real, string and enum items into plain
 * .NET values, and wrap struct, union, bitfield, array and model items in child DynamicInstance
 * objects. Those child wrappers are cached by name or index, so repeated reads return the same
 * object. Writes through TrySetMember and TrySetIndex assign only scalar items through
 * Instance.Value and refuse composite targets. Items are looked up on the wrapped instance on
 * every call, so the wrapper keeps no copies of values, only of child wrappers.
 */
using System;
using System.Collections.Specialized;
using System.Dynamic;
using Tormeno.Net.Desc;

namespace ElbeBex.UrbNet
{
    public class DynamicInstance : DynamicObject
    {
        /// <summary>
        /// Internal so that DynamicInterface, in the same assembly, can unwrap it and pass the raw
        /// Instance to property writes and method calls.
        /// </summary>
        internal readonly Instance _instance;

        /// <summary>
        /// Cache of child wrappers, created only on the first composite access. ListDictionary
        /// searches linearly, so lookups stay cheap only while few children are cached.
        /// </summary>
        private readonly Lazy<ListDictionary> _dic = new Lazy<ListDictionary>(() => new ListDictionary());
        private ListDictionary Members => _dic.Value;

        public DynamicInstance(Instance instance)
        {
            _instance = instance;
        }


        /// <summary>
        /// The base implementation returns false, so any explicit or implicit conversion of a
        /// DynamicInstance fails at run time.
        /// </summary>
        public override bool TryConvert(ConvertBinder binder, out object result)
        {
            return base.TryConvert(binder, out result);
        }


        /// <summary>
        /// Reading
        /// </summary>
        /// <param name="binder"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            string name = binder.Name;
            // Removes every '@' before the lookup. The cleaned name is also the cache key for
            // composite children.
            name = name.Replace("@", "");
            Instance o = _instance.getItem(name);
            // The base TryGetMember returns false, so reading a name the instance does not have
            // makes the dynamic access throw.
            if (o == null) return base.TryGetMember(binder, out result); // Just in case if nothing found
            // Scalar kinds unwrap to their value; for example, an Integer item yields
            // IntegerValue. Composite kinds return a cached child wrapper, so d.a.b walks nested
            // items one level per access.
            switch (o.Class.MetaType)
            {
                case eMetaType.Void:
                    result = null;
                    return true;
                case eMetaType.Integer:
                    result = ((IntegerInstance) o).IntegerValue;
                    return true;
                case eMetaType.Real:
                    result = ((RealInstance) o).RealValue;
                    return true;
                case eMetaType.String:
                    result = ((StringInstance) o).StringValue;
                    return true;
                case eMetaType.Enum:
                    result = ((EnumInstance) o).EnumName;
                    return true;
                case eMetaType.Struct:
                    result = GetOrCreateItem(o, name);
                    return true;
                case eMetaType.Union:
                    result = GetOrCreateItem(o, name);
                    return true;
                case eMetaType.Bitfield:
                    result = GetOrCreateItem(o, name);
                    return true;
                case eMetaType.Array:
                    result = GetOrCreateItem(o, name);
                    return true;
                case eMetaType.Model:
                    result = GetOrCreateItem(o, name);
                    return true;
                // Any kind not listed returns false, which makes the dynamic read fail.
                default:
                    result = null;
                    return false;
            }
        }

        public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result)
        {
            // Only the first index is used, and it must be a boxed int. Unboxing a long or a
            // string index throws InvalidCastException instead of falling through to base.
            var index = (int)indexes[0];
            // Indexing works only when the wrapped instance is an array. In every other case base
            // returns false and the access fails.
            if (_instance.Class.MetaType == eMetaType.Array)
            {
                Instance item = ((ArrayInstance)_instance).getItem(index);
                if (item == null) return base.TryGetIndex(binder, indexes, out result);
                // Scalar elements are returned by value, with the same mapping as TryGetMember.
                // Any other kind falls out of the switch into the caching step below.
                switch (item.Class.MetaType)
                {
                    case eMetaType.Void:
                        result = null;
                        return true;
                    case eMetaType.Integer:
                        result = ((IntegerInstance) item).IntegerValue;
                        return true;
                    case eMetaType.Real:
                        result = ((RealInstance) item).RealValue;
                        return true;
                    case eMetaType.String:
                        result = ((StringInstance) item).StringValue;
                        return true;
                    case eMetaType.Enum:
                        result = ((EnumInstance) item).EnumName;
                        return true;
                }
                // Composite array elements are cached under their index as text, e.g. element 3 under "3",
                // in the same dictionary as named members.
                result = GetOrCreateItem(item, index.ToString());
                return true;
            }
            return base.TryGetIndex(binder, indexes, out result);
        }

        /// <summary>
        /// Reads the wrapped instance's ItemsCount on each access rather than storing it.
        /// </summary>
        public int ItemCount => _instance.ItemsCount;

        public override bool TrySetIndex(SetIndexBinder binder, object[] indexes, object value)
        {
            // Same rule as TryGetIndex: the index must be a boxed int.
            var index = (int)indexes[0];
            if (_instance.Class.MetaType == eMetaType.Array)
            {
                Instance item = ((ArrayInstance)_instance).getItem(index);
                if (item == null) return base.TrySetIndex(binder, indexes, value);
                // Scalar elements take the raw argument through Instance.Value, and Void accepts
                // and discards it. Composite elements return false, so assigning to them fails.
                switch (item.Class.MetaType)
                {
                    case eMetaType.Void:
                        return true;
                    case eMetaType.Integer:
                        item.Value = value;
                        return true;
                    case eMetaType.Real:
                        item.Value = value;
                        return true;
                    case eMetaType.String:
                        item.Value = value;
                        return true;
                    case eMetaType.Enum:
                        item.Value = value;
                        return true;
                    case eMetaType.Struct:
                        return false;
                    case eMetaType.Union:
                        return false;
                    case eMetaType.Bitfield:
                        return false;
                    case eMetaType.Array:
                        return false;
                    case eMetaType.Model:
                        return false;
                    default:
                        value = null;
                        return false;
                }
            }
            return base.TrySetIndex(binder, indexes, value);
        }

        /// <summary>
        /// Writing
        /// </summary>
        /// <param name="binder"></param>
        /// <param name="value">type: int, double, string or null</param>
        /// <returns></returns>
        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            string name = binder.Name;
            // The item is fetched fresh on each write. The child cache is never touched here, so
            // cached wrappers keep referring to the same Instance objects.
            Instance o = _instance.getItem(name);
            if (o == null) return base.TrySetMember(binder, value); // Just in case if nothing found
            switch (o.Class.MetaType)
            {
                // A Void item accepts any value and ignores it.
                case eMetaType.Void:
                    return  true;
                case eMetaType.Integer:
                   o.Value = value;
                    return true;
                case eMetaType.Real:
                    o.Value = value;
                    return true;
                case eMetaType.String:
                    o.Value = value;
                    return true;
                case eMetaType.Enum:
                    o.Value = value;
                    return true;
                // A composite member cannot be replaced as a whole; returning false makes the
                // assignment throw. Callers write through the fields instead: d.s.x = 1 reads s as
                // a child wrapper, then sets x on it.
                case eMetaType.Struct:
                    return false;
                case eMetaType.Union:
                    return false;
                case eMetaType.Bitfield:
                    return false;
                case eMetaType.Array:
                    return false;
                case eMetaType.Model:
                    return false;
                default:
                    value = null;
                    return false;
            }
        }



        /// <summary>
        /// Returns the wrapper stored under name if there is one; otherwise it wraps instance,
        /// stores it and returns it. Because of this, repeated reads give reference-equal results:
        /// d.s and d.s are the same object.
        /// </summary>
        private object GetOrCreateItem(Instance instance, string name)
        {
            if (Members.Contains(name))
            {
                return  Members[name];
            }
            var one = new DynamicInstance(instance);
            Members.Add(name, one);
            return one;
        }
    }
}

/*
 * Declares TypeLibrary, which maps Tormeno descriptor types to local Type objects, and
 * RecordDescriptorLibrary, which pairs a long-keyed descriptor map with a TypeLibrary. make first
 * looks in the lookup map by the descriptor's type hash and falls back to create on a miss. create
 * switches on the Tormeno meta type: each listed kind returns null and any other kind throws.
 * getType and Types read a separate map keyed by id.
 */
namespace TELSAVEL.Net.Services.Probe.Data {
    
    public class TypeLibrary {
        System.Collections.Generic.Dictionary<ulong, Type > lookup = new System.Collections.Generic.Dictionary<ulong, Type>();
        System.Collections.Generic.Dictionary<ulong, Type > types = new System.Collections.Generic.Dictionary<ulong, Type>();

        public TypeLibrary() {
        }
        public Type make(Tormeno.Net.Desc.iType type) {
            Type e;
            // The lookup map is keyed by the descriptor's ulong getTypeHash value, not by the id
            // used in getType.
            if (lookup.TryGetValue (type.getTypeHash (), out e)) {
                return e;
            }
            else {
                e = create (type);
                return e;
            }
        }
        /// <summary>
        /// An unknown id returns null instead of throwing, so callers must check the result.
        /// </summary>
        public Type getType(ulong id) {
            Type r;
            if (types.TryGetValue (id, out r)) {
                return r;
            }
            else {
                return null;
            }
        }
        public System.Collections.Generic.IEnumerable<Type > Types {
            get { return types.Values; }
        }
        
        Type create(Tormeno.Net.Desc.iType type) {
            switch (type.MetaType) {
                default:
                        throw new System.ArgumentOutOfRangeException();
                case Tormeno.Net.Desc.eMetaType.Integer:
                case Tormeno.Net.Desc.eMetaType.Real:
                case Tormeno.Net.Desc.eMetaType.String:
                case Tormeno.Net.Desc.eMetaType.Time:
                case Tormeno.Net.Desc.eMetaType.Enum:
                case Tormeno.Net.Desc.eMetaType.Bitfield:
                case Tormeno.Net.Desc.eMetaType.Array:
                case Tormeno.Net.Desc.eMetaType.Object:
                case Tormeno.Net.Desc.eMetaType.Reference:
                case Tormeno.Net.Desc.eMetaType.Tuple:
                case Tormeno.Net.Desc.eMetaType.Record:
                    return null;
            }
        }
    }

    public class RecordDescriptorLibrary
    {
        private readonly System.Collections.Generic.Dictionary<long, RecordDescriptor> items = new System.Collections.Generic.Dictionary<long, RecordDescriptor>();

        /// <summary>
        /// The constructor is private, so only this class can create instances. A null type_lib is
        /// replaced by a new empty TypeLibrary.
        /// </summary>
        private RecordDescriptorLibrary(TypeLibrary type_lib = null) {
            TypeLibrary = type_lib ?? new TypeLibrary ();
        }

        /// <summary>
        /// The setter is public, so the library can be swapped after construction, including for
        /// null.
        /// </summary>
        public TypeLibrary TypeLibrary { get; set; }
    }
}

using System;
using Tormeno.Net.Libs;

namespace TELSAVEL.Net.Services.Probe.Data {
    /// <summary>
    /// Members take 0 to 10 in order, e.g. F32 is 8; inserting or reordering shifts every later
    /// value.
    /// </summary>
    public enum eBinaryType {
        U8, U16, U32, U64, S8, S16, S32, S64, F32, F64, Ref
    }

    /// <summary>
    /// Distinct from Tormeno.Net.Desc.eMetaType, which TypeLibrary switches on and which also
    /// has Reference, Tuple and Record.
    /// </summary>
    public enum eMetaType {
        Integer,
        Real,
        String,
        Time,

        Enum,       // Independed integer type (subtype), may be signed (internal integer type speciefies it)
        Bitfield,   // Bytestring with dedicated bits. Array of integer internal
        Array,      // Array of any other datatypes (for example arrays of records or array of string)
        Object      // class scalar object with dynamic fields
    }
}

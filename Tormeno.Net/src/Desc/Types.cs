/*
 * Holds the library of built-in types: integers, fixed-point reals, strings, special types and hub
 * objects. Field initializers create each type as a shell with its name and scalar limits. The
 * static constructor then adds enum elements, struct fields and bitfield items, which reference
 * other fields, and finally calls build. build registers every public static field holding an
 * iType in a dictionary keyed by Name, and New and getType look types up there. The two create
 * overloads make new, unregistered types, either empty by meta kind or wrapping a UDDB type.
 */
using System;
using System.Collections.Generic;
namespace Tormeno.Net.Desc {
 using UDDB; using Math=System.Math;

public static class Types {
 #region Type Declarations
 #region Integer
 public static readonly IntegerType u8 = new IntegerType() {
  Signed=false, Size=1, Name="u8", Min=0, Max=0xFF,
 };
 public static readonly IntegerType s8 = new IntegerType() {
  Signed=true, Size=1, Name="s8", Min=-0x80, Max=0x7F
 };
 public static readonly IntegerType u16 = new IntegerType() {
  Signed=false, Size=2, Name="u16", Min=0, Max=0xFFFF,
 };
 public static readonly IntegerType s16 = new IntegerType() {
  Signed=true, Size=2, Name="s16", Min=-0x8000, Max=0x7FFF,
 };
 public static readonly IntegerType u32 = new IntegerType() {
  Signed=false, Size=4, Name="u32", Min=0, Max=0xFFFFFFFF
 };
 public static readonly IntegerType s32 = new IntegerType() {
  Signed=true, Size=4, Name="s32", Min=-0x80000000, Max=0x7FFFFFFF
 };
 public static readonly IntegerType u64 = new IntegerType() {
  Signed=false, Size=8, Name="u64", Min=0, Max=0x7FFFFFFFFFFFFFFF
 };
 public static readonly IntegerType s64 = new IntegerType() {
  Signed=true, Size=8, Name="s64", Min=long.MinValue, Max=0x7FFFFFFFFFFFFFFF
 };
 #endregion
 #region Real
 /// <summary>
 /// Largest magnitude of a fixed-point type whose total size and fraction size are given in bytes.
 /// The integer bytes supply 2^(8*int bytes)-1, and the fraction adds 1 minus one step. Example:
 /// lim(2,1) = (1&lt;&lt;8)-1 + (1 - 1/256) = 255 + 0.99609375 = 255.99609375, so fp11 spans about
 /// ±255.996.
 /// </summary>
 static double lim(int size, int mantissa) {
  return (1L<<((size-mantissa)*8)) -1 + (1.0 - 1.0/(1<<(mantissa*8)));
 }
 public static readonly RealType fp11 = new RealType() {  // 2 =  8:8
  Size=2, FractionSize=1, Name="fp11", Min=-lim(2,1), Max=lim(2,1)
 };
 public static readonly RealType fp22 = new RealType() {  // 4 = 16:16
  Size=4, FractionSize=2, Name="fp22", Min=-lim(4,2), Max=lim(4,2)
 };
 public static readonly RealType fp44 = new RealType() {  // 8 = 32:32
  Size=8, FractionSize=4, Name="fp44", Min=-lim(8,4), Max=lim(8,4)
 };
 public static readonly RealType fp31 = new RealType() { // 4 = 24:8
  Size=4, FractionSize=1, Name="fp31", Min=-lim(4,1), Max=lim(4,1)
 };
 public static readonly RealType fp13 = new RealType() {// 4 = 8:24
  Size=4, FractionSize=3, Name="fp13", Min=-lim(4,3), Max=lim(4,3)
 };
 public static readonly RealType fp62 = new RealType() { // 8 = 48:16
  Size=8, FractionSize=2, Name="fp62", Min=-lim(8,2), Max=lim(8,2)
 };
 public static readonly RealType fp26 = new RealType() { // 8 = 16:48
  Size=8, FractionSize=6, Name="fp26", Min=-lim(8,6), Max=lim(8,6)
 };
 #endregion
 #region String
 /// <summary>
 /// The fixed-length strings carry their capacity in Length, while String below uses Length 0 with
 /// FixedLength false for variable length.
 /// </summary>
 public static readonly StringType str4 = new StringType() {
  Length=4, FixedLength=true, Name="str4"};
 public static readonly StringType str8 = new StringType() {
  Length=8, FixedLength=true, Name="str8"};
 public static readonly StringType str16 = new StringType() {
  Length=16, FixedLength=true, Name="str16"};

 public static readonly StringType String = new StringType() {
  Length=0, FixedLength=false, Name="string"};
 #endregion
 #region Special Types
 public static readonly VariantType variant = new VariantType() {Name="variant"};
 public static readonly VoidType Void = new VoidType();
 public static readonly IntegerType Bool = new IntegerType() {
  Signed=false, Size=1, Name="Bool", Title="bool", Min=0, Max=1
 };
 public static readonly IntegerType Time = new IntegerType() {
  Signed=false, Size=4, Name="Time", Title="Time", 
 };
 public static readonly IntegerType Date = new IntegerType() {
  Signed=false, Size=4, Name="Date", Title="Date", 
 };
 public static readonly IntegerType Version = new IntegerType() {
  Signed=false, Size=2, Name="Version", Title="Version", 
 };
 public static readonly IntegerType DeviceID = new IntegerType() {
  Signed=false, Size=2, Name="DeviceID", Title="Device ID", Min=0, Max=65535, 
 };
 public static readonly IntegerType TypeID = new IntegerType() {
  Signed=false, Size=2, Name="TypeID", Title="Type ID", Min=0, Max=65535, 
 };
 public static readonly IntegerType SN = new IntegerType() {
  Signed=false, Size=4, Name="SN", Title="Serial Number" };
 /// <summary>
 /// The elements are added in the static constructor, because they are created after the field
 /// initializers have run.
 /// </summary>
 public static readonly EnumType AccessLevel = new EnumType() {
  UnderlayingType=u8, Name="AccessLevel", Title="Access Level" };

 public static readonly StructType DeviceCard = new StructType() {
  Name="DeviceCard", Title="Device card"
 };

 public static readonly StructType NetTime = new StructType() {
  Name="NetTime", Title="Net Time"
 };
 
 public static readonly StructType GUID = new StructType() {
  Name="GUID", Title="GUID"
 };

 public static readonly StructType Union = new StructType() {
  Name="Union", Title="Union"
 };

 public static readonly StructType Point = new StructType() {
  Name="Point", Title="Bidirectional path"
 };

 /// <summary>
 /// Its 64-bit underlying type holds the 4-bit length and the 56-bit hop data added in the static
 /// constructor, 60 bits in all.
 /// </summary>
 public static readonly BitfieldType Path = new BitfieldType() {
  UnderlayingType=s64, Name="Path", Title="Net path"
 };

 public static readonly BitfieldType TraceOption = new BitfieldType() {
  UnderlayingType=u8, Name="TraceOption", Title="Trace option"
 };
 #endregion
 #region Hub objects
 public static readonly IntegerType DirectionMap = new IntegerType() {
  Signed=false, Size=2, Name="DirectionMap", Min=0, Max=65535, 
 };
 public static readonly IntegerType EchoMap = new IntegerType() {
  Signed=false, Size=2, Name="EchoMap", Min=0, Max=65535, 
 };
 public static readonly EnumType DirectionState = new EnumType() {
  UnderlayingType=u8, Name="DirectionState", Title="Hub direction state"
 };
 public static readonly BitfieldType DirectionOptions = new BitfieldType() {
  UnderlayingType=u8, Name="DirectionOptions", Title="Hub direction options"
 };
 public static readonly StructType DirectionInfo = new StructType() {
  Name="DirectionInfo", Title="Hub direction information"
 };
 /// <summary>
 /// No Length is given, so it keeps the default and is variable-length; EchoMapArray below is fixed
 /// at 16 EchoMap entries.
 /// </summary>
 public static readonly ArrayType DirectionList = new ArrayType(){
  ItemType=DirectionInfo, FixedLength=false, Name="DirectionList",
  Title="List of direction info"
 };
 public static readonly ArrayType EchoMapArray = new ArrayType(){
  ItemType=EchoMap, Length=16, FixedLength=true, Name="EchoMapArray",
  Title="List of direction info"
 };
 public static readonly StructType DirectionStat = new StructType() {
  Name="DirectionStat", Title="Hub direction statistics"
 };
 public static readonly StructType NodeSynopsis = new StructType() {
  Name="NodeSynopsis", Title="Hub synopsis"
 };
 public static readonly EnumType NodeEvent = new EnumType() {
  UnderlayingType=u8, Name="NodeEvent", Title="Hub event"
 };
 #endregion
 #endregion
 
 /// <summary>
 /// Name-to-type registry that build fills exactly once. Because Dictionary.Add throws on a
 /// repeated key, two library types with the same Name would make type initialization fail.
 /// </summary>
 static Dictionary<string, iType> type_lib = new Dictionary<string, iType>();

 /// <summary>
 /// C# runs all static field initializers before this body, so every type referenced here already
 /// exists when its elements, fields or bits are attached.
 /// </summary>
 static Types() {
  #region Build Enums
  //AccessLevel:
  // Indirect initialization, because enum uses other types.
  AccessLevel.addElement(new EnumTypeItem() {Value=0, Name="Guest", Title="Guest"});
  AccessLevel.addElement(new EnumTypeItem() {Value=1, Name="User", Title="User"});
  AccessLevel.addElement(new EnumTypeItem() {Value=2, Name="Admin", Title="Admin"});
  AccessLevel.addElement(new EnumTypeItem() {Value=3, Name="Root", Title="Root"});
  // Default is assigned after the elements are added. Guest is both the first element and the one
  // with value 0.
  AccessLevel.Default = AccessLevel.getElement(0);
  #endregion
  #region Build Structures
  // List of structures
  DeviceCard.addItem(new StructTypeItem() {
   Type=DeviceID, Name="DID", Title="Device ID"});
  DeviceCard.addItem(new StructTypeItem() {
   Type=DeviceID, Name="VID", Title="Virtual ID"});
  DeviceCard.addItem(new StructTypeItem() {
   Type=DeviceID, Name="CID", Title="Complex ID"});
  DeviceCard.addItem(new StructTypeItem() {
   Type=SN, Name="SN", Title="Serial Number"});
  DeviceCard.addItem(new StructTypeItem() {
   Type=Version, Name="HV", Title="Hardware Version"});
  DeviceCard.addItem(new StructTypeItem() {
   Type=Version, Name="SV", Title="Software Version"});
  DeviceCard.addItem(new StructTypeItem() {
   Type=Version, Name="UV", Title="URB Version"});
  
  NetTime.addItem(new StructTypeItem() {
   Type=u32, Name="tick", Title="Relative net time"});
  NetTime.addItem(new StructTypeItem() {
   Type=u32, Name="update_timeout", Title="Timeout"});
  NetTime.addItem(new StructTypeItem() {
   Type=u8, Name="distance", Title="Distance"});

  GUID.addItem(new StructTypeItem() {
   Type=u32, Name="dec_prefix", Title="Decimal Prefix"});
  GUID.addItem(new StructTypeItem() {
   Type=u16, Name="dec_sufix", Title="Decimal Sufix"});
  GUID.addItem(new StructTypeItem() {
   Type=u16, Name="number", Title="Number"});
  GUID.addItem(new StructTypeItem() {
   Type=Version, Name="version_hw", Title="Revision"});
  GUID.addItem(new StructTypeItem() {
   Type=Version, Name="version_sw", Title="Software version"});
  GUID.addItem(new StructTypeItem() {
   Type=u8, Name="months", Title="Months"});
  GUID.addItem(new StructTypeItem() {
   Type=u8, Name="year", Title="Year"});
  GUID.addItem(new StructTypeItem() {
   Type=u8, Name="checksum", Title="Checksum"});

  Union.addItem(new StructTypeItem() {
   Type=DeviceID, Name="vid", Title="Device type"});
  Union.addItem(new StructTypeItem() {
   Type=TypeID, Name="type_id", Title="Type ID"});
  // The data field is a variant, so its content type is not fixed by this declaration.
  Union.addItem(new StructTypeItem() {
   Type=variant, Name="data", Title="Data"});

  Point.addItem(new StructTypeItem() {
   Type=Path, Name="down", Title="Path to device"});
  Point.addItem(new StructTypeItem() {
   Type=Path, Name="up", Title="Path to root"});
  #endregion
  #region Build bitfields
  // The first item takes the low-order or high-order bits according to BitfieldType's own layout
  // rules; only the 4/56 split is fixed here.
  Path.addItem(new BitfieldTypeItem() {
   BitSize=4, Name="length", Title="Length"});
  Path.addItem(new BitfieldTypeItem() {
   BitSize=56, Name="data", Title="Hops"});

  // Each trace level is an independent 1-bit flag, so several levels can be set at once within the
  // u8.
  TraceOption.addItem(new BitfieldTypeItem() {
   BitSize=1, Name="critical", Title="Critical"});
  TraceOption.addItem(new BitfieldTypeItem() {
   BitSize=1, Name="error", Title="Error"});
  TraceOption.addItem(new BitfieldTypeItem() {
   BitSize=1, Name="warning", Title="Warning"});
  TraceOption.addItem(new BitfieldTypeItem() {
   BitSize=1, Name="info", Title="Info"});
  #endregion
  #region Hub object Initialization
  //DirectionState:
  // Indirect initialization, because enum uses other types.
  DirectionState.addElement(new EnumTypeItem() {Value=0, Name="dsNone", Title="None"});
  DirectionState.addElement(new EnumTypeItem() {Value=1, Name="dsUnpluged", Title="Unpluged"});
  DirectionState.addElement(new EnumTypeItem() {Value=2, Name="dsOffline", Title="Offline"});
  DirectionState.addElement(new EnumTypeItem() {Value=3, Name="dsOnline", Title="Online"});
  // As with AccessLevel, the default is the element that is both first and has value 0 (dsNone).
  DirectionState.Default = DirectionState.getElement(0);
  //DirectionOptions:
  // Indirect initialization, because structure use bitfield
  DirectionOptions.addItem(new BitfieldTypeItem() 
   {BitSize=1, Name="BusMode", Title="Bus ready"});
  DirectionOptions.addItem(new BitfieldTypeItem() 
   {BitSize=1, Name="LineMode", Title="Line"});
  DirectionOptions.addItem(new BitfieldTypeItem() 
   {BitSize=1, Name="DumbMode", Title="Dumb device ready"});
  DirectionOptions.addItem(new BitfieldTypeItem() 
   {BitSize=1, Name="VirtualMode", Title="Virtual mode"});
  // DirectionInfo:
  DirectionInfo.addItem(new StructTypeItem(){
   Type=u8, Name="id", Title="ID"
  });
  // A struct field may reference a bitfield or enum type, so DirectionOptions and DirectionState
  // are filled above before this structure is used.
  DirectionInfo.addItem(new StructTypeItem(){
   Type=DirectionOptions, Name="mode", Title="Options"
  });
  DirectionInfo.addItem(new StructTypeItem() {
   Type=DirectionState, Name="state", Title="State"});
  DirectionInfo.addItem(new StructTypeItem(){
   Type=DirectionMap, Name="echos", Title="Echos map"
  });

  DirectionStat.addItem(new StructTypeItem(){
   Type=u32, Name="bytes_tx"
  });
  DirectionStat.addItem(new StructTypeItem(){
   Type=u32, Name="bytes_rx"
  });
  DirectionStat.addItem(new StructTypeItem(){
   Type=u32, Name="pkt_tx"
  });
  DirectionStat.addItem(new StructTypeItem(){
   Type=u32, Name="pkt_rx"
  });
  DirectionStat.addItem(new StructTypeItem(){
   Type=u32, Name="pkt_droped"
  });
  DirectionStat.addItem(new StructTypeItem(){
   Type=u32, Name="pkt_loose"
  });

  NodeSynopsis.addItem(new StructTypeItem(){
   Type=u8, Name="backDirectionID", Title="Back direction id"
  });
  NodeSynopsis.addItem(new StructTypeItem(){
   Type=DirectionMap, Name="allDirection", Title="All hub direction map"
  });
  NodeSynopsis.addItem(new StructTypeItem(){
   Type=DirectionMap, Name="onlineDirection", Title="Online direction map"
  });
  NodeSynopsis.addItem(new StructTypeItem(){
   Type=DirectionMap, Name="unplugedDirection", Title="Unpluged direction map"
  });
  NodeSynopsis.addItem(new StructTypeItem(){
   Type=EchoMap, Name="allEchos", Title="All hub echos map"
  });

  // NodeEvent values start at 1 and no Default is assigned, unlike the other enums built here.
  NodeEvent.addElement(new EnumTypeItem(){
   Value=1, Name="nePlug", Title="Connect"
  });
  NodeEvent.addElement(new EnumTypeItem(){
   Value=2, Name="neUnplug", Title="Disconnect"
  });
  #endregion
  // Runs last in the constructor, so registration happens only after every library type has been
  // populated.
  build();
 }
  
 /// <summary>
 /// Each call returns a new instance of a registered type, or null for an unknown name. The lookup
 /// is case-sensitive, so "u8" succeeds and "U8" returns null.
 /// </summary>
 public static Instance New(string type_name) {
  iType t;
  if (type_lib.TryGetValue(type_name,out t)) 
   return t.instantiate();
  else 
   return null;
 }

 /// <summary>
 /// Returns the shared library object itself rather than a copy, so changes made to it are seen by
 /// every user of that type.
 /// </summary>
 public static iType getType(string type_name) {
  iType t;
  if (type_lib.TryGetValue(type_name, out t)) return t;
  else return null;
 }
  
 /// <summary>
 /// Creates a new empty type of the requested kind that is not added to the registry. A meta value
 /// not listed in the switch gives null.
 /// </summary>
 public static iType create(eMetaType meta) {
  iType t = null;
  switch (meta) {
  case eMetaType.Void: t = new VoidType(); break;
  case eMetaType.Variant: t = new VariantType(); break;
  case eMetaType.Integer: t = new IntegerType(); break;
  case eMetaType.Real: t = new RealType(); break;
  case eMetaType.String: t = new StringType(); break;
  case eMetaType.Enum: t = new EnumType(); break;
  case eMetaType.Bitfield: t = new BitfieldType(); break;
  case eMetaType.Array: t = new ArrayType(); break;
  case eMetaType.Struct: t = new StructType(); break;
  case eMetaType.Union: t = new UnionType(); break;
  }
  return t;
 }
 
 /// <summary>
 /// Maps each UDDB meta type to its descriptor class; UDDB FixedPoint becomes RealType, and a UDDB
 /// Union is read as a StructType. A null input or an unlisted meta type gives null. Composite
 /// kinds receive host so that they can resolve the types they reference.
 /// </summary>
 public static iType create(iInterface host, Tormeno.UDDB.Type wrapped_type) {
  iType t = null;
  if (wrapped_type == null) return null;
  switch (wrapped_type.MetaType) {
  case MetaType.Void: t = new VoidType(wrapped_type as Tormeno.UDDB.VoidType); break;
  case MetaType.Variant: t = new VariantType(wrapped_type as Tormeno.UDDB.VariantType); break;
  case MetaType.Integer: t = new IntegerType(wrapped_type as Tormeno.UDDB.IntegerType); break;
  case MetaType.FixedPoint: t = new RealType(wrapped_type as Tormeno.UDDB.FixedPointType); break;
  case MetaType.String: t = new StringType(wrapped_type as Tormeno.UDDB.StringType); break;
  case MetaType.Enum: t = new EnumType(host, wrapped_type as Tormeno.UDDB.EnumType); break;
  case MetaType.Bitfield: t = new BitfieldType(host, wrapped_type as Tormeno.UDDB.BitfieldType); break;
  case MetaType.Array: t = new ArrayType(host, wrapped_type as Tormeno.UDDB.ArrayType); break;
  case MetaType.Struct: t = new StructType(host, wrapped_type as Tormeno.UDDB.StructType); break;
  case MetaType.Union: t = new UnionType(host, wrapped_type as Tormeno.UDDB.StructType); break;
  }
  return t;
 }

 static void build() {
  // GetFields() without flags returns only public fields, so the private type_lib is skipped.
  // Fields whose values are not iType are ignored by the as-cast below.
  foreach (var fi in typeof(Types).GetFields()) {
   iType ty = fi.GetValue(null) as iType;
   if (ty != null) type_lib.Add(ty.Name, ty);
  }
 }

} // Types
} // Tormeno.Net.Desc

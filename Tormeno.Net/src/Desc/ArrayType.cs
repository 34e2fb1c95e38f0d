/*
 * Describes an array type. There are two ways to build one. The empty constructor is used for the
 * static declarations, where properties are set directly. The other constructor copies a UDDB
 * array type and resolves its item type through the owning interface. Item captions come from a
 * custom title, from an enum list, or from a numbered default. The type hash is computed on the
 * first request and cached.
 */
using System;
using Math = System.Math;
namespace Tormeno.Net.Desc {
 using UDDB;
 using Desc;
public class ArrayType : iArrayType {
 readonly Hash hash = new Hash();
 public ArrayType() { Attributes = new Tormeno.UDDB.AttributeList(); }
 
 public ArrayType(iInterface ifc, Tormeno.UDDB.ArrayType t) : this() {
  UDDBStuff.copyFrom(this, t);
  Length = t.Length;
  // A stored length of zero marks a variable-length array, so Length 16 gives a fixed array and
  // Length 0 gives a growable one.
  FixedLength = t.Length != 0;
  Units = t.Unit;
  ItemType = InterfaceStuff.resolve(ifc, t.ItemType);
  string ct;
  EnumType ctl;
  // Both custom-title properties are set only when the lookup succeeds; otherwise they stay null
  // and getItemsTitle falls back to numbering.
  if (Desc.Attribute.ArrayItemTitle.tryGetArrayItemCustomTitle(this, ifc, out ct, out ctl)) {
   CustomItemsTitle = ct;
   CustomItemsTitleList = ctl;
  }
 }
	
 public bool FixedLength { get; set; }

 public int Length { get; set; }

 public iType ItemType { get; set; }

 public string CustomItemsTitle { get; set; }

 public EnumType CustomItemsTitleList { get; set; }

 public Instance instantiate() { return new ArrayInstance(this); }

 public string Units { get; set; }

 public iType SuperType { get { return null; } }

 public bool Polymorphous { get { return ItemType.Polymorphous; } }

 public eMetaType MetaType { get { return eMetaType.Array; } }

 /// <summary>
 /// Equality is structural: names, IDs and titles are ignored, and item types are compared
 /// recursively through their own DuckEqual.
 /// </summary>
 public bool DuckEqual(iType o) {
  iArrayType other = o as iArrayType;
  if (other == null) return false;
  return other.FixedLength == FixedLength && other.Length == Length 
   && other.ItemType.DuckEqual(ItemType);
 }

 public int ID { get; set; }

 public string Name { get; set; }

 public string Title { get; set; }

 public string Text { get; set; }

 public Tormeno.UDDB.AttributeList Attributes { get; set; }

 /// <summary>
 /// An enum element whose value equals the index wins, then CustomItemsTitle. {INDEX} is zero-based
 /// and {NUMBER} one-based, so "Port {NUMBER}" at index 2 gives "Port 3". With no title at all,
 /// index 2 gives "#3".
 /// </summary>
 public string getItemsTitle(int item_index) {
  string t = null;
  if (CustomItemsTitleList != null) {
   var e = CustomItemsTitleList.getElementByValue(item_index);
   t = e == null ? CustomItemsTitle : e.Title;
  } else if (CustomItemsTitle != null)
   t = CustomItemsTitle;
  if (t != null) {
   t = t.Replace("{INDEX}", item_index.ToString());
   t = t.Replace("{NUMBER}", (item_index+1).ToString());
   return t;
  } else
   return "#"+(item_index+1); 
 }

 public ulong getTypeHash() {
  // A zero hash means "not yet computed". Changing Length or ItemType after the first call does
  // not refresh the cached value.
  if (hash.isZero) {
   TypeStuff.__calcHash(this, hash);
   hash.add(Length);
   hash.add(ItemType);
  }
  return hash.Value;
 }
	
 public override string ToString() {
  return Name + " - array type, inner type:" + ItemType.Name
   + (FixedLength ? ", fixed length:" + Length : string.Empty);
 }
 
} //ArrayType
} //Net.Desc

/*
 * Gives an existing type a new ID while reusing its definition. Units, Name, Title, Text and
 * Attributes each return the wrapped type's value until a non-null override is assigned. Hash,
 * meta type, super type, polymorphism and structural equality always come from the wrapped type,
 * so a typedef hashes and compares like its source.
 */
using System;
using Math = System.Math;
namespace Tormeno.Net.Desc {
 using UDDB;
 using Desc;
public class Typedef : iType, iTypeProxy {
 public Typedef(iType source_type, int newTypeID) {
  Type = source_type;
  id_ = newTypeID;
 }
	
 /// <summary>
 /// Assigning null restores the fallback to the wrapped type's units; the same holds for every
 /// overridable property below.
 /// </summary>
 string units_; public string Units {
  get {
   if (units_ == null) return Type.Units;
   else return units_;
  }
  set { units_ = value; }
 }

 int id_; public int ID {
  get { return id_; }
  set { id_ = value; }
 }

 string name_; public string Name {
  get {
   if (name_ == null) return Type.Name;
   else return name_;
  }
  set { name_ = value; }
 }

 string title_; public string Title { 
  get {
   if (title_ == null) return Type.Title;
   else return title_;
  }
  set { title_ = value; }
 }

 string text_; public string Text { 
  get {
   if (text_ == null) return Type.Text;
   else return text_;
  }
  set { text_ = value; }
 }
 
 Tormeno.UDDB.AttributeList attr_; public Tormeno.UDDB.AttributeList Attributes {
  get {
   if (attr_ == null) return Type.Attributes;
   else return attr_;
  }
  set { attr_ = value; }
 }

 /// <summary>
 /// The hash is taken from the source type, so the new ID and any overridden names do not change
 /// it.
 /// </summary>
 public ulong getTypeHash() { return Type.getTypeHash(); }

 public Instance instantiate() { return Instance.create(this); }

 public iType Type { get; set; }
 
 public iType SuperType { get { return Type.SuperType; } }

 public eMetaType MetaType { get { return Type.MetaType; } }
 
 public bool Polymorphous { get { return Type.Polymorphous; } }

 /// <summary>
 /// Returns false when no source type is set; otherwise equality is decided entirely by the source
 /// type.
 /// </summary>
 public bool DuckEqual(iType o) { return Type != null && Type.DuckEqual(o); }

} //Typedef
} //Net.Desc

/*
 * Describes a struct type: StructTypeItem pairs a field name with its type, and StructType keeps
 * an ordered field list plus the Polymorphous flag that StructInstance reads for its size prefix.
 * A type is built empty and filled with addItem, or built from a UDDB struct by resolving the base
 * type and each field type through an iInterface. Its type hash is computed on first request from
 * the type and every field and then cached.
 */
using System;
using System.Collections.Generic;
using Tormeno.Net.Libs;
using Tormeno.UDDB;
namespace Tormeno.Net.Desc {
			
    public class StructTypeItem : iTypeProxy, iEntity, iMeasurable {
		public StructTypeItem() {
			Attributes=new AttributeList();
		}

		public StructTypeItem(string name,iType t):this() {
			Type=t;
			Name=name;
		}
		public StructTypeItem(iInterface ifc,Tormeno.UDDB.StructItem t):this() {
			this.copyFrom(t);
			Units=t.Unit;
			Type=ifc.resolve(t.Type);
		}
		#region iTypeProxy interface
		public iType Type {
			get; set;
		}
		#endregion
		#region iEntity interface
		public int ID {
			get; set;
		}
		public string Name {
			get; set;
		}
		public string Title {
			get; set;
		}
		public string Text {
			get; set;
		}
		public AttributeList Attributes {
			get; set;
		}
		#endregion
		#region iDefinedObject interface
		public string Units {
			get; set;
		}
		#endregion
		public void calcTypeHash(Hash hash) {
			TypeStuff.__calcHash((iEntity)this,hash);
			// The field's type is added after its entity data, so changing a field's type changes
			// the struct hash.
			hash.add(Type);
		}
    }
    public class StructType : iStructType, iType, iEntity, iMeasurable, iCompound, iSelector<iTypeProxy>  {
      private readonly List<StructTypeItem> items;
			private bool polymorph;
      /// <summary>
      /// Cache for getTypeHash; a zero hash means not yet computed.
      /// </summary>
      readonly Hash hash=new Hash();
      public StructType() {
        Attributes=new AttributeList();
        items=new List<StructTypeItem>();
        polymorph=false;
      }
      public StructType(iInterface ifc,Tormeno.UDDB.StructType t) {
        Attributes=new AttributeList();
        this.copyFrom(t);
        items=new List<StructTypeItem>();
        Units=t.Unit;
        SuperType=ifc.resolve(t.BaseType);
				for (int i=0;i<t.ItemCount;i++) addItem(new StructTypeItem(ifc,t[i]));
				// Polymorphous comes from whether the source type reports isOverridingRequired.
				polymorph=t.isOverridingRequired();
      }
			/// <summary>
			/// Null is rejected; items are appended, so call order sets each field's index, and
			/// duplicate names are not checked.
			/// </summary>
			public StructTypeItem addItem(StructTypeItem t) {
				if (t==null) throw new ArgumentNullException();
				items.Add(t);
				return t;
			}
			
			public void clearItems() {
				items.Clear();
			}

			public Instance instantiate() {
       return new StructInstance(this);
      }

			#region iDefinedObject interface
			public string Units {
        get; set;
      }
      #endregion
      #region iType interface
      public iType SuperType {
        get; set;
      }
			public bool Polymorphous {
				get { return polymorph;}
				set { polymorph=value;}
			}

			public eMetaType MetaType {
				get { return eMetaType.Struct;}
			}

			/// <summary>
			/// Structural match by position only: field names are ignored, so a struct with fields
			/// x and y matches one with fields a and b when the types at each index DuckEqual.
			/// </summary>
			public bool DuckEqual(iType o) {
				iStructType os=o as iStructType;
				if (os==null) return false;
				if (ItemsCount!=os.ItemsCount) return false;
				for (int i=0;i<ItemsCount;i++) {
					if (!getItem(i).Type.DuckEqual(os.getItem(i).Type)) return false;
				}
				return true;
			}
			#endregion
			#region iEntity interface
			public int ID {
				get; set;
			}
			public string Name {
				get; set;
			}
			public string Title {
				get; set;
			}
			public string Text {
				get; set;
			}
			public AttributeList Attributes {
				get; set;
			}
			#endregion
			#region iStructType interface
			public int ItemsCount {
        get {return items.Count;}
			}

      public IEnumerable<iTypeProxy> Items {
        get {return items;}
      }
      public iTypeProxy getItem(int index) {
        return items[index];
      }
      public ulong getTypeHash() {
        // Computed on the first call and reused afterwards while the hash stays non-zero.
        if (hash.isZero) {
          TypeStuff.__calcHash((iType)this,hash); 
          foreach(StructTypeItem a in items) a.calcTypeHash(hash);
        }
        return hash.Value;
      }
			#endregion
			public override string ToString() {
				return Name+" - struct type with "+ItemsCount+" items";
			}
		}
	}

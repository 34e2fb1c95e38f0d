/*
 * Holds the value of a StructType as one child Instance per field, in field order, each made from
 * its field's type and given copyFrom with the field proxy. Copying, comparing, hashing, rendering
 * and serializing walk the children by index, so text and binary forms depend on field order. A
 * Polymorphous type's binary form starts with a one-byte size of the field bytes, checked after
 * load and update.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Tormeno.Net.Libs;
using Tormeno.UDDB;
using Tormeno.UDDB.Libs;
namespace Tormeno.Net.Desc {
	public class StructInstance:Instance {
		StructType type;
		Instance[] items;
		public StructInstance(StructType t) {
			type=t;
			items=new Instance[t.ItemsCount];
			int n=0;
			foreach(iTypeProxy a in t.Items) {
				Instance i=a.Type.instantiate();
				i.copyFrom(a);
				items[n++]=i;
			}
		}
		#region Instance Interface
		public override int ItemsCount {
			get { return items.Length;}
		}
		public IEnumerable<Instance> Items {
			get {return items;}
		}
		public override Instance getItem(int item_index) {
			return items[item_index];
		}
		public override iType Class {
			get { return type;}
		}
		public override dynamic Value {
			get {return this;}
			set {
				if (value is Instance) copyFrom((Instance) value);
				else throw new InstanceTypeMissmatchException(value.ToString()+" not assignable to StructInstance:"+Class.Name);
			}
		}
		public override void copyFrom(Instance o) {
			if (!(o is StructInstance || o is Tuple)) throw new InstanceTypeMissmatchException();
			// Only the common leading fields are copied: a three-field struct copying a two-item
			// Tuple takes fields 0 and 1 and keeps field 2.
			int k=Math.Min(ItemsCount,o.ItemsCount);
			for (int i=0;i<k;i++) getItem(i).copyFrom(o.getItem(i));
		}
		public override void parse(string value) {
			parse(new StringStream(value,null));
		}
		private void parse(StringStream st) {
			if (!st.try_skip_token(StringStream.Token.StructOpenBracket)) throw new InstanceSerializationException("Unrecognized struct pattern");
			// Entries given by position load into items[index]; entries given by name load into
			// the child that getItem(name) returns.
			st.try_parse_keyvalue_list(StringStream.Token.StructCloseBracket, (int index,StringStream stream) => {items[index].load(stream);}
				,(string name,StringStream stream) => {getItem(name).load(stream);});
		}
		public override void render(StringStream dest) {
			dest.push('{');
			for (int i=0;i<items.Length;i++) {
				// Field names are written only in HumanMode, so other output is positional.
				if (dest.HumanMode) {
					dest.push(items[i].Name);
					dest.push(':');
				}
				items[i].render(dest);
				if (i<items.Length-1) dest.push(',');
			}
			dest.push('}');
		}
		public override void resetToDefault() {
			foreach(Instance i in items) i.resetToDefault();
		}
		public override void save(SerialStream st) {
			int start_pos=0;
			if (type.Polymorphous) {
				start_pos=st.WritePosition;
				st.push_byte(0);
			}
			for(int i=0;i<ItemsCount;i++) getItem(i).save(st);
			if (type.Polymorphous) {
				int end_pos=st.WritePosition;
				st.WritePosition=start_pos;
				// Example: start at 10, fields take 6 bytes, end at 17, so 17-10-1=6 is written at
				// 10; the byte cast keeps only the low 8 bits.
				st.push((byte) (end_pos-start_pos-1)); 
				// Restoring the end position lets whatever is saved next follow the struct rather
				// than overwrite it.
				st.WritePosition=end_pos;
			}
		}
		public override void load(SerialStream st) {
			int start_pos=0;
			int build_size=0;
			if (this.type.Polymorphous) {
				start_pos=st.ReadPosition;
				build_size=st.pop_byte();
			}
			// A failure in any field is rethrown as a serialization exception carrying that
			// field's name.
			for(int i=0;i<ItemsCount;i++) {try {
				getItem(i).load(st);
			} catch(InstanceSerializationException ex) {
				throw new InstanceSerializationException(ex,getItem(i).Name);
			} catch(Exception ex) {
				throw new InstanceSerializationException(ex,getItem(i).Name,ex.Message);
			}}
			if (this.type.Polymorphous) {
				// Stored size counts the field bytes only; ReadPosition minus start also includes
				// the prefix byte, so one is taken off before comparing with the stored value.
				if (build_size!=(st.ReadPosition-start_pos-1)) throw new InstanceSerializationException("Несовпадение полиморфных типов");   
			}
		}
		public override bool update(SerialStream st) {
			int start_pos=0;
			int build_size=0;
			if (this.type.Polymorphous) {
				start_pos=st.ReadPosition;
				build_size=st.pop_byte();
			}
			bool u=false;
			// Every field is read even after a change is found, so the stream ends past the whole
			// struct.
			for(int i=0;i<ItemsCount;i++) if (getItem(i).update(st)) u=true;
			if (this.type.Polymorphous) {
				if (build_size!=(st.ReadPosition-start_pos-1)) throw new InstanceSerializationException("Несовпадение полиморфных типов");   
			}
			return u;
		}
		public override void save(StringStream st) {
			render(st);
		}
		public override void load(StringStream st) {
			parse(st);
		}
		public override bool Equals(Instance other) {
			if (other is StructInstance || other is Tuple) {
				if (ItemsCount!=other.ItemsCount) return false;
				for (int i=0;i<ItemsCount;i++) if (!getItem(i).Equals(other.getItem(i))) return false;
			}
			return true;
		}
		public override string ToString() {
			StringStream sr=new StringStream();
			render(sr);
			return sr.ToString();
		}
		protected override int InternalGetHashCode() {
			// Order matters: child hashes a then b give (0*397^a)*397^b.
			return items.Aggregate(0, (current, t) => current*397 ^ t.GetHashCode());
		}
		
		
		public override bool observe(iInstanceObserver observator) {
			if (!observator.structure(this)) return false;
			// A false from structure stops and returns false; a false from open skips the children
			// but still returns true; a child returning false stops the rest, yet close is still
			// called.
			if (!observator.open(this,ItemsCount, true)) return true;
			for (int i=0;i<ItemsCount;i++) if (!getItem(i).observe(observator)) break;
			observator.close();
			return true;
		}
		#endregion
		#region Dynamic Instance
		public override bool TryGetMember(GetMemberBinder binder,out object result) {
			Instance a=getItem(binder.Name);
			if (a!=null) {
				result=a;
				return true;
			}
			throw new InstanceArgumentException("Unknown field name '"+binder.Name+"' in struct "+Class.Name);
		}
		public override bool TrySetMember(SetMemberBinder binder,object value) {
			Instance a=getItem(binder.Name);
			if (a!=null) {
				// Assigns through the child's Value setter, so the child's own conversion rules
				// apply.
				a.Value=value;
				return true;
			}
			throw new InstanceArgumentException("Unknown field name '"+binder.Name+"' in struct "+Class.Name);
		}
		#endregion
	}
}

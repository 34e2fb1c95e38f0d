using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Tormeno.Net.Libs;
using Tormeno.UDDB;
using Tormeno.UDDB.Libs;

namespace Tormeno.Net.Desc
{
	public class Tuple : Instance
	{
		iStructType type;
		List<Instance> items;
		string title;
		string text;
		int id;
		AttributeList attr;

		public Tuple()
		{
			type = null;
			_name = "_tuple";
			items = new List<Instance>();
		}

		public Tuple(iStructType t) : this()
		{
			UDDBStuff.copyFrom(this as iEntity, t as iEntity);

			foreach (iTypeProxy i in t.Items)
			{
				Instance I = i.Type.instantiate();
				UDDBStuff.copyFrom(I as iEntity, i as iEntity);
				add(I);
			}

		}

		public Tuple(Tuple t) : this()
		{
			UDDBStuff.copyFrom(this as iEntity, t as iEntity);

			for (int i = 0; i < t.ItemsCount; i++)
			{
				Instance I = t.getItem(i).clone();
				UDDBStuff.copyFrom(I as iEntity, t.getItem(i) as iEntity);
				add(I);
			}

		}

        public Tuple(ArgumentList args) : this()
        {
            _name = "args";
            for (int i = 0; i < args.ItemsCount; i++)
            {
				Typedef item = args.getItem(i);
                Instance I = item.Type.instantiate();
                UDDBStuff.copyFrom(I as iEntity, item as iEntity);
                add(I);
            }
        }

		public override int ID
		{
			get
			{
				if (id == 0)
					return (type != null) ? type.ID : 0;
				return id;
			}
			set { 
				id = value;
			}
		}

		public override string Name
		{
			get
			{
				return _name ?? type?.Name;
			}
			set
			{
				_name = value;
			}
		}

		public override string Title
		{
			get
			{
				return title ?? type?.Title;
			}
			set
			{
				title = value;
			}
		}

		public override string Text
		{
			get
			{
				return text ?? type?.Text;
			}
			set
			{
				text = value;
			}
		}

		public override AttributeList Attributes
		{
			get
			{
				return attr ?? type?.Attributes;
			}
			set
			{
				attr = value;
			}
		}

		/// <summary>
		/// Добавляет новый элемент
		/// </summary>
		public Tuple add(Instance inst)
		{
			items.Add(inst);
			trySetParent(inst, this);
			updateType();
			return this;
		}

		/// <summary>
		/// Добавляет новый элемент c указанным именем
		/// </summary>
		public Tuple add(Instance inst, string item_name)
		{
			inst.Name = item_name;
			return add(inst);
		}

		/// <summary>
		/// Вставляет новый элемент в указанную позицию
		/// </summary>
		public Tuple insert(int inx, Instance inst)
		{
			items.Insert(inx, inst);
			trySetParent(inst, this);
			updateType();
			return this;
		}

		/// <summary>
		/// Вставляет новый элемент в указанную позицию c указанным именем
		/// </summary>
		public Tuple insert(int inx, Instance inst, string item_name)
		{
			inst.Name = item_name;
			return insert(inx, inst);
		}
		
		public bool remove(string name)
		{
			int inx = find(name);
			if (inx < 0)
				return false;
			trySetParent(items[inx], null);
			items.RemoveAt(inx);
			updateType();
			return true;
		}

		public Instance removeAt(int inx)
		{
			Instance i = items[inx];
			items.RemoveAt(inx);
			trySetParent(i, null);
			updateType();
			return i;
		}

		public Instance this[int inx]
		{
			get
			{
				return items[inx];
			}
			set
			{
				items[inx] = value;
				updateType();
			}
		}

		public Instance this[string name]
		{
			get
			{
				int inx = find(name);
				if (inx < 0)
					throw new InstanceArgumentException("Unknown item name - " + name);
				return items[inx];
			}
			set
			{
				int inx = find(name);
				if (inx < 0)
					throw new InstanceArgumentException("Unknown item name - " + name);
				items[inx] = value;
				updateType();
			}
		}

		public Tuple Parent { get; set; }

		public override int ItemsCount => items.Count;

		public IEnumerable<Instance> Items => items;

		public override Instance getItem(int item_index)
		{
			return items[item_index];
		}

		public override iType Class
		{
			get
			{
				return (type == null) ? (type = buildType()) : type;
			}

		}

		public override dynamic Value
		{
			get
			{
				return this;
			}

			set
			{
				if (value is Instance)
					copyFrom((dynamic)value);
				else
					throw new InstanceTypeMissmatchException(((dynamic)value).ToString() + " not assignable to tuple:" + Name);
			}
		}

		public override void copyFrom(Instance o)
		{
            if (o is StructInstance || o is Tuple)
            {
                int mx = Math.Min(ItemsCount, o.ItemsCount);
                for (int i = 0; i < mx; i++)
                    getItem(i).copyFrom(o.getItem(i));
            }
            else
                throw new InstanceTypeMissmatchException(null);
		}

		public override void parse(string value)
		{
			StringStream st = new StringStream(value, null);
			parse(st);
		}

		void parse(StringStream st)
		{
			if (!st.try_skip_token(StringStream.Token.FuncOpenBracket))
				throw new InstanceSerializationException("Unrecognized tuple pattern");
			st.try_parse_keyvalue_list(
			  StringStream.Token.FuncCloseBracket,
			  (int index, StringStream stream) => items[index].load(stream),
			  (string name, StringStream stream) => getItem(name).load(stream)
			);
		}

		public override void render(StringStream dest)
		{
            if (dest.HumanMode)
                dest.push('(');
            for (int i = 0; i < items.Count; i++)
            {
                dest.push(items[i].Name);
                dest.push(": ");
                items[i].render(dest);
                if (i < items.Count - 1)
                    dest.push(", ");
            }
            if (dest.HumanMode)
				dest.push(')');
		}

		public override void resetToDefault()
		{
			foreach (Instance i in items)
				i.resetToDefault();
		}

		public override void save(SerialStream st)
		{
	        for (int i = 0; i <  ItemsCount; i++)
	            getItem(i).save(st);
		}

        public override void load(SerialStream st)
        {
            for (int i = 0; i < ItemsCount; i++)
            {
                try 
                {
                	getItem(i).load(st);
                }
                catch(InstanceSerializationException e)
                {
                    throw new InstanceSerializationException(e, getItem(i).Name, null);
                }
                catch (Exception e)
                {
                    throw new InstanceSerializationException(e, getItem(i).Name, e.Message);
                }
            }
        }

        public override bool update(SerialStream st)
        {
            bool rv = false;
	        for (int i = 0; i <  ItemsCount; i++)
	            if(getItem(i).update(st) == true)
	                rv = true;
            return rv;
        }


        public override void save(StringStream st)
		{
			render(st);
		}

		public override void load(StringStream st)
		{
			parse(st);
		}

		public override bool Equals(Instance other)
		{
			if (ItemsCount != other.ItemsCount)
				return false;
	        for (int i = 0; i <  ItemsCount; i++)
	            if (getItem(i).Equals(other.getItem(i)) == false)
	            	return false;
	        return true;
		}

		public override Instance clone()
		{
			return new Tuple(this);
		}

		public void updateType()
		{
			if (type != null)
			{
				Parent?.updateType();
				type = null;
			}
		}

		public int find(string name)
		{
			for (int i = 0; i < items.Count; i++)
				if (items[i].Name == name)
					return i;
			return -1;
		}

		public override string ToString()
		{
			StringStream st = new StringStream();
			render(st);
			return st.ToString();
		}

		protected override int InternalGetHashCode()
		{
			return items.Aggregate(0, (current, t) => (current * 397) ^ t.GetHashCode());
		}

		private void trySetParent(Instance inst, Tuple parent)
		{
			var tuple = inst as Tuple;
			if (tuple != null)
				tuple.Parent = parent;
		}

		StructType buildType()
		{
			var result = new StructType {
				Name = Name,
				Title = Title,
				Text = Text,
			};
			result.Attributes = Attributes ?? new AttributeList();
			
			for (int i = 0; i < ItemsCount; i++) {
				var item = getItem(i);
				result.addItem(new StructTypeItem(item.Name, item.Class) { 
					Title = item.Title,
					Text = item.Text,
					Attributes = item.Attributes
				});
			}
			return result;
		}

		#region CSharp features

		public override bool observe(iInstanceObserver observator)
		{
			if (observator.tuple(this) == false)
				return false; /// canceled
			if (observator.open(this, ItemsCount, true) == false)
				return true; /// restricted
			for (int i = 0; i < ItemsCount; i++)
			{
				if (getItem(i).observe(observator) == false)
					break; /// canceled
			}
			observator.close();
			return true;
		}


        #region dynamic binding interface

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            Instance item = this[binder.Name];
            if (item != null)
            {
                result = item;
                return true;
            }
            throw new InstanceArgumentException("Unknown field name '"+binder.Name+"' in tuple "+Class.Name);
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            Instance item = this[binder.Name];
            if (item != null)
            {
                item.Value = value;
                return true;
            }
            throw new InstanceArgumentException("Unknown field name '" + binder.Name + "' in tuple " + Class.Name);
        }

        #endregion dynamic binding interface
        #endregion CSharp features
    }
	
}

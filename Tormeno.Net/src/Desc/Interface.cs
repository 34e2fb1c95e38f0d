/*
 * Builds the runtime description of one device interface from its UDDB form and serves its members
 * by ID or name. The UDDB constructor fills five NamedSelector tables, types first, then sets the
 * specific flag. instantiate later replays every table into a builder, and lateBinding runs
 * deferred binders once a device is known. InterfaceStuff adds type lookups on any iInterface, and
 * NamedSelector is the paired name/ID dictionary behind each table.
 */
using System;
using System.Collections.Generic;
using Tormeno.Net.Pkt;
using Tormeno.UDDB;

namespace Tormeno.Net.Desc {
	public class Interface : iInterface, iExceptionLogger<Exception> {
		public Interface() {
			Description = null;
			ExceptionLog = new ExceptionLog();
			Attributes = new UDDB.AttributeList();
			properties = new NamedSelector<iProperty>();
			methods = new NamedSelector<iMethod>();
			events = new NamedSelector<iEvent>();
			defines = new NamedSelector<iDefine>();
			types = new NamedSelector<iType>();
		}

		public Interface(UDDB.Interface o) : this() {
			Description = o;
			// The parent of the UDDB interface must be a UDDB.Device; VID is taken from it.
			VID = (o.Parent as UDDB.Device).VID;
			UDDBStuff.copyFrom(this, o);
			// Keeps the low 8 bits: 0x1234 becomes 0x34.
			ID &= (1 << 8) - 1; //8bit, unsigned, non polymorphous
			// Types are added first, so InterfaceStuff.resolve in the member constructors finds
			// them by name instead of creating them.
			foreach (var type in o.AllTypes) {
				add(Tormeno.Net.Desc.Types.create(this, type));
			}
			foreach (var prop in o.AllProperties) {
				add(new Property(this, prop));
			}

			foreach (var meth in o.AllMethods) {
				add(new Method(this, meth));
			}

			foreach (var evt in o.AllEvents) {
				add(new Event(this, evt));
			}

			foreach (var def in o.AllDefines) {
				add(new Define(this, def));
			}

			// Runs after copyFrom, since it reads the copied ID and attributes.
			detectSpecificFlag();
		}

		public bool SpecificInterface {
			get;set;
		}


		public UDDB.Interface Description {
			get; private set;
		}

		public void add(Property v) {
			properties.add(v, v.ID, v.Name);
		}
		public void add(Method v) {
			methods.add(v, v.ID, v.Name);
		}
		public void add(Event v) {
			events.add(v, v.ID, v.Name);
		}
		public void add(Define v) {
			defines.add(v, v.ID, v.Name);
		}




		/// <summary>
		/// A second type with the same name and the same ID is ignored; the same name with another
		/// ID throws. A duplicate ID under a different name reaches NamedSelector.add, which throws
		/// from Dictionary.Add.
		/// </summary>
		public void add(iType v) {
			iType old = types.getItem(v.Name);
			if (old != null) {
				if (old.ID == v.ID) return;

				throw new Exception("Попытка добавить тип с неуникальным именем: " + old.Name +
				" в интерфейс " + (Description.Name ?? "unknow") + " vid:" + VID
				);
			} 
			types.add(v, v.ID, v.Name);
		}

		//===============================================================================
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
		public int VID {
			get; set;
		}


		readonly NamedSelector<iProperty> properties;
		public iNamedSelector<iProperty> Properties { get { return properties; } }


		readonly NamedSelector<iMethod> methods;
		public iNamedSelector<iMethod> Methods { get { return methods; } }


		readonly NamedSelector<iEvent> events;
		public iNamedSelector<iEvent> Events { get { return events; } }


		readonly NamedSelector<iDefine> defines;
		public iNamedSelector<iDefine> Defines { get { return defines; } }


		readonly NamedSelector<iType> types;
		public iNamedSelector<iType> Types { get { return types; } }

		//===============================================================================


		public iExceptionLog<Exception> ExceptionLog {
			get; private set;
		}



		/// <summary>
		/// Hands types to the builder before properties, methods, events and defines; within a
		/// table, the order is that of the name dictionary's values.
		/// </summary>
		public void instantiate(iInterfaceBuilder fact) {

			foreach (var type in types.Items) {
				fact.addType(type);
			}
			foreach (var prop in properties.Items) {
				fact.addProperty(prop);
			}
			foreach (var meth in methods.Items) {
				fact.addMethod(meth);
			}
			foreach (var evt in events.Items) {
				fact.addEvent(evt);
			}
			foreach (var def in defines.Items) {
				fact.addDefine(def);
			}



		}


		/// <summary>
		/// Set and Get both look up a property by element ID, Call looks up a method, and Event an
		/// event. Other commands and unknown IDs give null.
		/// </summary>
		public iElement getElement(eURBCommand cmd, int eid) {
			switch (cmd) {
				case eURBCommand.Set:
					return properties.getItem(eid);
				case eURBCommand.Get:
					return properties.getItem(eid);
				case eURBCommand.Call:
					return methods.getItem(eid);
				case eURBCommand.Event:
					return events.getItem(eid);

				default:
					return null;
			}
		}


		void detectSpecificFlag()
		{
			// An interface with ID 0 is specific regardless of its attributes.
			SpecificInterface = ID == 0 || Attribute.AttributeExtension.isExist(Attribute.WellKnownAttribute.Specific, this);
		}


		#region late binding of types
		List<Action<iDevice, iInterface>> binders;

		/// <summary>
		/// Runs each binder once with the device and this interface. A DescException is logged and
		/// the loop goes on; any other exception leaves the method with the list still in place.
		/// Afterwards the list is dropped, so a second call does nothing until new requests arrive.
		/// </summary>
		public void lateBinding(iDevice dev)
		{
			if(binders==null) return;
			foreach(var x in binders)
				try {
					x(dev, this);
				}
				catch (DescException e) {
					ExceptionLog.addException(e);
				}
			binders.Clear();
			binders = null;
		}
		public void addLateBindingRequest(Action<iDevice, iInterface> binder)
		{
			if (binder == null)
				throw new NullReferenceException();
			if (binders == null)
				binders = new List<Action<iDevice, iInterface>>();
			binders.Add(binder);
		}
		#endregion

	}


	public static class InterfaceStuff {
		/// <summary>
		/// Returns the interface's type of that name if present. Otherwise it creates one from the
		/// UDDB type and adds it, so repeated calls share one object. A null type gives null, and a
		/// null from Types.create is returned without being added.
		/// </summary>
		public static iType resolve(this iInterface self, UDDB.Type type) {

			if (type == null) return null;
			var q = self.Types.getItem(type.Name);
			if (q != null)
				return q;
			iType r = Types.create(self, type);
			if(r!=null)
				self.add(r);
			return r;
		}

		/// <summary>
		/// Finds the first polymorphous type with the override attribute whose supertype name
		/// equals the mangled name of the base interface and type; null if there is none.
		/// </summary>
		public static iType getOverridedTypeFor(this iInterface self, iInterface base_interface, iType base_type)
		{
			string mangled_name = UDDB.Type.makeMangledName(base_interface.Name, base_type.Name);
			foreach (var t in self.Types.Items) {
				if (t.Polymorphous && t.SuperType != null && AttributeHelper.isOverride(t.Attributes) && t.SuperType.Name == mangled_name)
					return t;
			}
			return null;
		}
		public static iType getOverridedTypeFor(this iInterface self, string base_interface_name, string base_type_name)
		{
			string mangled_name = UDDB.Type.makeMangledName(base_interface_name, base_type_name);
			foreach (var t in self.Types.Items) {
				if (t.Polymorphous && t.SuperType != null && AttributeHelper.isOverride(t.Attributes) && t.SuperType.Name == mangled_name)
					return t;
			}
			return null;
		}
	}





	/// <summary>
	/// Keeps each item under both its ID and its name. add throws on a repeated key from
	/// Dictionary.Add, and getItem returns default(T) for an unknown key.
	/// </summary>
	public class NamedSelector<T> : iNamedSelector<T>{
		public NamedSelector() {
			byName = new Dictionary<string, T>();
			byID = new Dictionary<int, T>();
		}

		public T this[string name] { get { return getItem(name); } }

		public void add(T v, int id, string name) {
			byID.Add(id, v);
			byName.Add(name, v);
		}

		public void clear()
		{
			byName.Clear();
			byID.Clear();
		}

		Dictionary<string, T> byName;
		Dictionary<int, T> byID;


		public int ItemsCount {
			get {
				return byName.Count;
			}
		}

		public IEnumerable<T> Items {
			get {
				return byName.Values;
			}
		}

		public T getItem(int id) {
			T item;
			if (byID.TryGetValue(id, out item))
				return item;
			return default(T);
		}

		public T getItem(string name) {
			T item;
			if (byName.TryGetValue(name, out item))
				return item;
			return default(T);
		}
	}
}

/*
 * Models one interface as four collections keyed by element name (properties, methods, events,
 * defines) plus a TypeManager that owns its types. init fills these from an XML stream. resolve
 * then binds members to types and numbers each kind of member separately. validate and
 * validateAttribute count the errors that remain. save and load write and read the same content to
 * a node stream: a node with tag 21, then base data, types and four counted lists in a fixed
 * order. init, resolve and validate run between Analyzer.Collector.openInterface and
 * closeInterface, so anything they report falls within this interface's scope.
 */
using System;
using System.Collections.Generic;

using Tormeno.UDDB.Libs;

namespace Tormeno.UDDB
{
	// Интерфейс
	public class Interface : Object
	{	
		/// <summary>
		/// The TypeManager gets this interface as its owner; all four member dictionaries start
		/// empty.
		/// </summary>
		public Interface()
		{
			types = new TypeManager(this);
			props = new Dictionary<string, Property>();
			methods = new Dictionary<string, Method>();
			events = new Dictionary<string, Event>();
			defines = new Dictionary<string, Define>();
		}
		/// <summary>
		/// Checks the types first, then each dictionary, and returns false at the first difference;
		/// base.Equals only decides the result when all four collections match.
		/// </summary>
		public override Boolean Equals(Object obj)
		{
			Interface iface = obj as Interface;
			if (iface == null) return false;
			if (!iface.types.Equals(types)) return false;
			if (!compareDict(iface.props, props)) return false;
			if (!compareDict(iface.methods, methods)) return false;
			if (!compareDict(iface.events, events)) return false;
			if (!compareDict(iface.defines, defines)) return false;
			return base.Equals(obj);
		}

		/// <summary>
		/// Equal counts plus every key of a being found in b means both hold the same key set,
		/// because dictionary keys are unique. Example: a = {x:1} and b = {y:1} pass the count
		/// check, but x is missing from b, so the result is false. Values are compared with the
		/// static Object.Equals, so two null values count as equal.
		/// </summary>
		private static bool compareDict<T>(Dictionary<string, T> a, Dictionary<string, T> b)
		{
			if (a.Count != b.Count) return false;
			foreach (var pair in a)
			{
				T other;
				if (!b.TryGetValue(pair.Key, out other)) return false;
				if (!Equals(pair.Value, other)) return false;
			}
			return true;
		}

		public override MetaType MetaType {
			get { return MetaType.Interface; }
		}
		#region Create & Destroy
		/// <summary>
		/// Each child's die runs while the dictionaries still reference it; only then are the
		/// collections cleared, the types torn down, and base.die called last.
		/// </summary>
		public override void die()
		{
			foreach(var prop in props) prop.Value.die();
			foreach(var method in methods) method.Value.die();
			foreach(var evt in events) evt.Value.die();
			foreach(var def in defines) def.Value.die();
			props.Clear();
			methods.Clear();
			events.Clear();
			defines.Clear();
			types.die();
			base.die();
		}
		public Interface clone()
		{
			Interface clone = new Interface();
			clone.copyFrom(this);
			return clone;
		}
		/// <summary>
		/// Each child is cloned and added through addX, so the clone's Parent becomes this
		/// interface and the null-name and duplicate-name checks apply. The collections are not
		/// cleared first, so on a non-empty target this merges rather than replaces, and a clashing
		/// name is logged and skipped. The types are copied with this interface as the new owner.
		/// </summary>
		public void copyFrom(Interface s)
		{
			ID = s.ID;
			foreach (var prop in s.props) addProperty(prop.Value.clone());
			foreach (var metod in s.methods) addMethod(metod.Value.clone());
			foreach (var evt in s.events) addEvent(evt.Value.clone());
			foreach (var def in s.defines) addDefine(def.Value.clone());
			types.copyFrom(s.types, this);
			base.copyFrom(s);
		}
		#endregion

		#region Load data
		/// <summary>
		/// Reads the name attribute first, then walks the child nodes one by one. Each recognised
		/// tag builds an element, and each failed element adds to errorCount without stopping the
		/// loop. The method returns true only when no child failed.
		/// </summary>
		public Boolean init(XmlStream st)
		{
			Int32 errorCount = 0;
			String name = null;
			st.read_attr("name", ref name);
			Name = name;

			Analyzer.Collector.openInterface(this);
			String nodeName = st.read_open_node();
			if (nodeName == null) return errorCount == 0;
			while (nodeName != null) {
				switch (nodeName) {
					case "typedef":
						// The plain "typedef" tag starts with MetaType.Unknown, while the array,
						// enum, bitfield, struct and union tags below preset the kind before load
						// is called.
						Typedef td = new Typedef(MetaType.Unknown);
						if (td.load(st)) types.addTypedef(td);
						else errorCount++;
						break;
					// =============================================
					case "property":
						Property prop = new Property();
						// addProperty runs only when init succeeded. If init fails, or the name is
						// null or already taken, the element is counted as an error and discarded
						// with die.
						if (prop.init(st) && addProperty(prop)) break;
						else {
							errorCount++;
							prop.die();
						}
						break;
					case "method":
						Method metod = new Method();
						if (metod.init(st) && addMethod(metod)) break;
						else {
							errorCount++;
							metod.die();
						}
						break;
					case "event":
						Event evt = new Event();
						if (evt.init(st) && addEvent(evt)) break;
						else {
							errorCount++;
							evt.die();
						}
						break;
					case "define":
						Define def = new Define();
						if (def.init(st) && addDefine(def)) break;
						else {
							errorCount++;
							def.die();
						}
						break;
					// =============================================
					case "array":
						Typedef ta = new Typedef(MetaType.Array);
						if (ta.load(st)) types.addTypedef(ta);
						else errorCount++;
						break;
					case "enum":
						Typedef te = new Typedef(MetaType.Enum);
						if (te.load(st)) types.addTypedef(te);
						else errorCount++;
						break;
					case "bitfield":
						Typedef tf = new Typedef(MetaType.Bitfield);
						if (tf.load(st)) types.addTypedef(tf);
						else errorCount++;
						break;
					case "struct":
						Typedef tst = new Typedef(MetaType.Struct);
						if (tst.load(st)) types.addTypedef(tst);
						else errorCount++;
						break;
					case "union":
						Typedef tu = new Typedef(MetaType.Union);
						if (tu.load(st)) types.addTypedef(tu);
						else errorCount++;
						break;
					default:
						// An unrecognised tag is first offered to loadParam; if that does not
						// accept it, the node is converted into an entry of this interface's
						// attributes rather than reported as an error.
						if(!loadParam(st, nodeName)) OuroborosHelper.converParam2Attr(nodeName, st, Attr);
						break;
				}
				nodeName = st.read_next_node();
			};
			st.read_close_node();
			Analyzer.Collector.closeInterface();
			return errorCount == 0;
		}

		/// <summary>
		/// The order of steps matters: all types are created before any member resolves against
		/// them. Failures set state to false but never stop the method, so one pass logs every
		/// problem. IDs are then handled per kind in two passes. register fails on a non-unique ID,
		/// and assign fails when the pool of 256 is exhausted, as the logged messages state.
		/// </summary>
		public Boolean resolve()
		{
			Boolean state = true;			
			Analyzer.Collector.openInterface(this);
			if(!types.createAllType()) state = false;
			foreach (KeyValuePair<String, Property> p in props)
				if(!p.Value.resolve(types)) state = false;
			foreach (KeyValuePair<String, Method> m in methods)
				if(!m.Value.resolve(types)) state = false;
			foreach (KeyValuePair<String, Event> e in events)
				if(!e.Value.resolve(types)) state = false;
			foreach (KeyValuePair<String, Define> e in defines)
				if(!e.Value.resolve(types)) state = false;

			var passigantor = new ID_Assignator(256, Analyzer.Collector);	
			foreach(var p in props)
				if(!passigantor.register(p.Value)) { Ouroboros.Instance.error("Свойство '" + Name + "." + p.Value.Name + "' имеет неуникальный ID = " + p.Value.ID); state = false;}
			foreach(var p in props)
				if(!passigantor.assign(p.Value)) { Ouroboros.Instance.error("Интерфейс '" + Name + "' имеет больше 256 свойств."); state = false; }
			// Clearing between kinds gives each kind its own ID space, so a property and a method
			// may carry the same number.
			passigantor.clear();
			foreach(var m in methods)
				if(!passigantor.register(m.Value)) { Ouroboros.Instance.error("Метод '" + Name + "." + m.Value.Name + "' имеет неуникальный ID = " + m.Value.ID); state = false; }
			foreach(var m in methods)
				if(!passigantor.assign(m.Value)) { Ouroboros.Instance.error("Интерфейс '" + Name + "' имеет больше 256 методов."); state = false; }
			passigantor.clear();
			foreach(var e in events)
				if(!passigantor.register(e.Value)) { Ouroboros.Instance.error("Событие '" + Name + "." + e.Value.Name + "' имеет неуникальный ID = " + e.Value.ID); state = false; }
			foreach(var e in events)
				if(!passigantor.assign(e.Value)) { Ouroboros.Instance.error("Интерфейс '" + Name + "' имеет больше 256 событий."); state = false; }
			passigantor.clear();
			foreach(var d in defines)
				if(!passigantor.register(d.Value)) { Ouroboros.Instance.error("Параметр '" + Name + "." + d.Value.Name + "' имеет неуникальный ID = " + d.Value.ID); state = false; }
			foreach(var d in defines)
				if(!passigantor.assign(d.Value)) { Ouroboros.Instance.error("Интерфейс '" + Name + "' имеет больше 256 параметров."); state = false; }

			Analyzer.Collector.closeInterface();
			return state;
		}
		
		/// <summary>
		/// An ID of -1 means no id was given for the interface and is counted as an error. Types
		/// and every member are validated in turn, and their error counts are summed.
		/// </summary>
		public override Int32 validate()
		{
			Int32 errorCount = 0;
			Analyzer.Collector.openInterface(this);
			errorCount += base.validate();
			if (ID == -1) {
				Ouroboros.Instance.error("Не заданно поле 'id' для интерфейса " + Name);
				errorCount++;
			}

			errorCount += types.checkAllType();
			foreach (var p in props)
				errorCount += p.Value.validate();
			foreach (var m in methods)
				errorCount += m.Value.validate();
			foreach (var e in events)
				errorCount += e.Value.validate();
			foreach (var d in defines)
				errorCount += d.Value.validate();

			Analyzer.Collector.closeInterface();
			return errorCount;
		}

		/// <summary>
		/// Each member's attribute set is validated against the member that owns it; the type and
		/// base counts are added to the total.
		/// </summary>
		public override Int32 validateAttribute()
		{
			Int32 errorCount = 0;
			errorCount += types.validateAttribute();

			foreach (var prop in props)
				errorCount += prop.Value.Attr.validate(prop.Value);
			foreach (var metod in methods)
				errorCount += metod.Value.Attr.validate(metod.Value);
			foreach (var evt in events)
				errorCount += evt.Value.Attr.validate(evt.Value);
			foreach (var def in defines)
				errorCount += def.Value.Attr.validate(def.Value);

			return errorCount+ base.validateAttribute(); ;
		}

		#endregion

		#region Add element
		// Добавить свойство (не возвращает код ошибки для упрощения использования)
		public Boolean addProperty(Property p) { 
			// A null name cannot be a dictionary key, and a repeated name would make Add throw.
			// Both cases are logged and return false instead, and init and agglutination rely on
			// that false. Parent is set only once the element is accepted.
			if (p.Name == null) { Ouroboros.Instance.error("Попытка добавить безымянное свойство в интерфейс " + Name); return false; }
			if (props.ContainsKey(p.Name)) { Ouroboros.Instance.error("Интерфейс " + Name + " уже содержит свойство с именем " + p.Name); return false; }
			p.Parent = this;
			props.Add(p.Name, p);
			return true;
		}
		public Boolean addMethod(Method p) {
			if (p.Name == null) { Ouroboros.Instance.error("Попытка добавить безымянный метод в интерфейс " + Name); return false; }
			if (methods.ContainsKey(p.Name)) { Ouroboros.Instance.error("Интерфейс " + Name + " уже содержит метод с именем " + p.Name); return false; }
			p.Parent = this;
			methods.Add(p.Name, p);
			return true;
		}
		public Boolean addEvent(Event p) {
			if (p.Name == null) { Ouroboros.Instance.error("Попытка добавить безымянное событие в интерфейс " + Name); return false; }
			if (events.ContainsKey(p.Name)) { Ouroboros.Instance.error("Интерфейс " + Name + " уже содержит событие с именем " + p.Name); return false; }
			p.Parent = this;
			events.Add(p.Name, p);
			return true;
		}
		public Boolean addDefine(Define p) {
			if (p.Name == null) { Ouroboros.Instance.error("Попытка добавить безымянный параметр в интерфейс " + Name); return false; }
			if (defines.ContainsKey(p.Name)) { Ouroboros.Instance.error("Интерфейс " + Name + " уже содержит параметр с именем " + p.Name); return false; }
			p.Parent = this;
			defines.Add(p.Name, p);
			return true;
		}
		/// <summary>
		/// Always reports success, whatever TypeManager does with the typedef.
		/// </summary>
		public Boolean addTypedef(Typedef td) { types.addTypedef(td); return true; }
		/// <summary>
		/// Succeeds when TypeManager.addType returns a non-null type.
		/// </summary>
		public Boolean addType(Type t) { return types.addType(t) != null; }
		#endregion

		#region Access to elements
		/// <summary>
		/// These return the dictionaries' struct enumerators, so callers must call MoveNext before
		/// reading Current. Iteration follows dictionary order.
		/// </summary>
		public Dictionary<String, Type>.Enumerator		getFirstType()			{ return types.getFirstType(); }
		public Dictionary<String, Property>.Enumerator	getFirstProperty()		{ return props.GetEnumerator();  }
		public IEnumerable<Type>						AllTypes				{ get { return types.allTypes; } }
		public IEnumerable<Property>					AllProperties			{ get { return props.Values; } }
		public Dictionary<String, Method>.Enumerator	getFirstMethod()		{ return methods.GetEnumerator(); }
		public IEnumerable<Method>						AllMethods				{ get { return methods.Values; } }
		public Dictionary<String, Event>.Enumerator		getFirstEvent()			{ return events.GetEnumerator(); }	
		public IEnumerable<Event>						AllEvents				{ get { return events.Values; } }
		public Dictionary<String, Define>.Enumerator	getFirstDefine()		{ return defines.GetEnumerator();  }		
		public IEnumerable<Define>						AllDefines				{ get { return defines.Values; } }
		public Int32 PropertyCount { get { return props.Count; } }
		public Int32 MethodCount { get { return methods.Count; } }
		public Int32 EventCount { get { return events.Count; } }
		public Int32 DefineCount { get { return defines.Count; } }
		public Int32 TypeCount { get { return types.Count; } }
		//-----------------------------
		public Property getProperty(Int32 id)
		{
			// This is a linear scan that returns the first member whose ID matches, or null. IDs
			// are only complete once resolve has assigned them.
			foreach (var p in props)
				if (p.Value.ID == id)
					return p.Value;
			return null;
		}
		public Method getMethod(Int32 id)
		{
			foreach (var p in methods)
				if (p.Value.ID == id)
					return p.Value;
			return null;
		}
		public Event getEvent(Int32 id)
		{
			foreach (var p in events)
				if (p.Value.ID == id)
					return p.Value;
			return null;
		}
		public Define getDefine(Int32 id)
		{
			foreach (var p in defines)
				if (p.Value.ID == id)
					return p.Value;
			return null;
		}
		//-----------------------------
		public Property getProperty(String name)
		{
			// Returns null for an unknown name; a null name makes TryGetValue throw
			// ArgumentNullException.
			Property p;
			if (props.TryGetValue(name, out p)) return p;
			return null;
		}
		public Method getMethod(String name)
		{
			Method p;
			if (methods.TryGetValue(name, out p)) return p;
			return null;
		}
		public Event getEvent(String name)
		{
			Event p;
			if (events.TryGetValue(name, out p)) return p;
			return null;
		}
		public Define getDefine(String name)
		{
			Define p;
			if (defines.TryGetValue(name, out p)) return p;
			return null;
		}
		//-----------------------------
		public Type getType(Int32 type_id)	{ return types[type_id]; }
		public Type getType(String name)			{ return types[name]; }
		//-----------------------------
		public void selectElementByAttribute(Attribute.ePrefix prefix, String name, List<Element> selected)
		{
			// The output list is cleared first, then filled in a fixed order: properties, methods,
			// events, defines.
			selected.Clear();
			search(prefix, name, getFirstProperty(), selected);
			search(prefix, name, getFirstMethod(), selected);
			search(prefix, name, getFirstEvent(), selected);
			search(prefix, name, getFirstDefine(), selected);
		}

		public void selectElementByAttribute(String prefix, String name, List<Element> selected)
		{
			selected.Clear();
			search(prefix, name, getFirstProperty(), selected);
			search(prefix, name, getFirstMethod(), selected);
			search(prefix, name, getFirstEvent(), selected);
			search(prefix, name, getFirstDefine(), selected);
		}
		//-----------------------------
		public Boolean overriding(Interface concrete_interface)
		{
			// Only the types take part in overriding; members are not compared.
			Int32 errorCount = 0;
			if(!types.overriding(concrete_interface)) errorCount++;
			return errorCount == 0;
		}
		/// <summary>
		/// Searches this interface first, then climbs the specialization chain. Example: if no
		/// match is found here, the parent is a Device, and its BaseDevice has a PrivateInterface,
		/// that interface is searched next, and so on. The search stops at the first match, a
		/// non-Device parent, a missing base device, or a null private interface, and returns null
		/// unless a match was found.
		/// </summary>
		public Type getOverrideTypeFromSpecializationHierachy(Type abstract_type)
		{
			Type result = null;
			Interface ifc = this;
			while(true)
			{
				result = ifc.getOverrideType(abstract_type);
				if (result != null) break;
				Device device = ifc.Parent as Device;
				if(device == null || device.BaseDevice == null) break;
				ifc = device.BaseDevice.PrivateInterface;
				if (ifc == null) break;
			}
			return result;
		}
		public Type getOverrideType(Type abstract_type)
		{
			// A candidate must share the abstract type's MetaType, carry the override attribute,
			// and have abstract_type as an ancestor. When several qualify, the first in
			// TypeManager's iteration order wins.
			foreach(var type in types.allTypes)
			{
				if (type.MetaType != abstract_type.MetaType) continue;
				if (!AttributeHelper.isOverride(type.Attr)) continue;
				if (!type.isAncestor(abstract_type)) continue;
				return type;
			}
			return null;
		}
		#endregion
		#region Access to data
		public TypeManager TypeManager { get { return types; } }
		#endregion
		#region Supply
		/// <summary>
		/// An element is selected when its attribute set holds a non-null entry for the prefix/name
		/// pair; the enumerator arrives by value, so the caller's copy is not advanced.
		/// </summary>
		private void search<T>(Attribute.ePrefix prefix, String name, Dictionary<String, T>.Enumerator en, List<Element> output) where T : Element
		{
			while (en.MoveNext()) {
				if (en.Current.Value.Attr[prefix, name] != null)
					output.Add(en.Current.Value);
			}
		}
		private void search<T>(String prefix, String name, Dictionary<String, T>.Enumerator en, List<Element> output) where T : Element
		{
			while (en.MoveNext()) {
				if (en.Current.Value.Attr[prefix, name] != null)
					output.Add(en.Current.Value);
			}
		}

		private void error(String txt)
		{
			Ouroboros.Instance.error("Ошибка в интерфейсе " + Name + ": " + txt);
		}
		private void error(String txt, Int32 line)
		{
			Ouroboros.Instance.error("Ошибка в интерфейсе " + Name + ": [" + line + "] " + txt);
		}
		#endregion

		#region Storing data
		/// <summary>
		/// The element Name is the node name and 21 is its tag, which load checks. Each list node's
		/// tag holds its element count, and the lists are written in the same order load reads
		/// them.
		/// </summary>
		public override void save(XWriteStream st)
		{
			st.open(Name, 21);
			base.save(st);
			types.save(st);
			st.open("proplist", props.Count);
			// The trailing st.close() sits outside the foreach, so it closes the list node once
			// after all elements are written.
			foreach (var prop in props.Values) prop.save(st); st.close();
			st.open("mthdlist", methods.Count);
			foreach (var metod in methods.Values) metod.save(st); st.close();
			st.open("evelist", events.Count);
			foreach (var evt in events.Values) evt.save(st); st.close();
			st.open("deflist", defines.Count);
			foreach (var def in defines.Values) def.save(st); st.close();
			st.close();
		}
		public override void load(XReadStream st)
		{
			// A node with any other tag is rejected before anything is read.
			if (st.Node.Tag != 21) throw new StoreException("Hекорректный тип записи");
			base.load(st);
			types.load(st);
			loadElements("proplist", st, props);
			loadElements("mthdlist", st, methods);
			loadElements("evelist", st, events);
			loadElements("deflist", st, defines);
		}

		/// <summary>
		/// The group's tag gives the expected count, and the child chain must hold exactly that
		/// many nodes. Example: a tag of 3 with two children throws on the third pass, and a tag of
		/// 2 with three children throws after the loop. Each element gets this interface as Parent
		/// before its own load runs. On success the stream is moved back to the group's parent.
		/// </summary>
		private void loadElements<T>(String group_name, XReadStream stream, Dictionary<String, T> dest) where T: Element, new()
		{
			dest.Clear();
			IXNode node = stream.open(group_name);
			if (node == null)
			{
				// undo is called before throwing when the group node is missing.
				stream.undo();
				throw new StoreException("Отсутствует список " + group_name);
			}

			Int32 count = node.Tag;
			IXNode child = node.Child;
			for(Int32 i = 0; i < count; i++)
			{
				if(child == null) throw new StoreException("Oбнаружено меньше элементов чем было заявлено");
				T element = new T();
				element.Parent = this;
				stream.Node = child;
				element.load(stream);
				// A repeated element name makes Dictionary.Add throw ArgumentException, which is
				// rethrown as a StoreException with the original as inner exception.
				try { dest.Add(element.Name, element); }
				catch (System.ArgumentException e) { throw new StoreException("Дублирование имен элеметов", e); }
				child = child.Next;
			}
			if(child != null) throw new StoreException("Найдено больше элементов чем было заявлено");
			stream.Node = node.Parent;
		}
		#endregion

		/// <summary>
		/// Source members are added as they are, not cloned, so they end up shared and their Parent
		/// becomes this interface. A name clash throws midway and leaves the members merged so far
		/// in place. Types are merged last.
		/// </summary>
		public void agglutination(Interface src)
		{
			agglutination(p => addProperty(p), src.props, "property");
			agglutination(p => addMethod(p), src.methods, "method");
			agglutination(p => addEvent(p), src.events, "event");
			agglutination(p => addDefine(p), src.defines, "define");
			types.agglutination(src.types);
		}
		/// <summary>
		/// pusher returns false when the add is refused, and that becomes an exception naming the
		/// interface, the member kind and the clashing key.
		/// </summary>
		private void agglutination<T>(Func<T, Boolean> pusher, Dictionary<String, T> src, String name)
		{
			foreach (KeyValuePair<string, T> p in src)
				if (!pusher(p.Value))
					throw new Exception(String.Format("Части описания устройства {0} имеют {1} с одинаковыми именами {2}.", 
						Name, name, p.Key));
		}

		// Отладочное
		public override String ToString()
		{
			return "interface " + Name + " ID:" + ID;
		}
		#region Field
		/// <summary>
		/// Each dictionary is keyed by its element's Name, which the addX methods and loadElements
		/// set as the key.
		/// </summary>
		private readonly TypeManager types;
		private Dictionary<String, Property> props;
		private Dictionary<String, Method> methods;
		private Dictionary<String, Event> events;
		private Dictionary<String, Define> defines;
		#endregion
	}
}

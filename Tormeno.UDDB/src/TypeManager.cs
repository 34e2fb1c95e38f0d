/*
 * Keeps the named types of one host interface and the typedefs still waiting to become types.
 * createAllType turns typedefs into types through createType: an alias clones its resolved target,
 * and any other kind is created by metatype and then initialised. addType registers the result
 * under its name. resolve looks a name up locally, then through interface 0's manager, then in its
 * own typedefs; a dotted name goes to the named interface or to a device's private interface.
 * external_resolve uses a set of names being built to detect cycles. assignTypeID fixes IDs below
 * 1024, save writes types in dependency order, and load rebuilds them from a typelist node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tormeno.UDDB.Libs;

namespace Tormeno.UDDB
{	public class TypeManager
	{
		public bool Finalized { get; private set; }

		public TypeManager(Interface host)
		{
			this.host = host;
			internal_types = new Dictionary<string, Type>();
			typedefs = new List<Typedef>();
			external_resolved_type_names = new HashSet<string>();
		}

		/// <summary>
		/// Compares only the name-to-type maps, by count and then per name with Type.Equals. Host,
		/// typedefs and Finalized do not take part.
		/// </summary>
		public override bool Equals(object obj)
		{
			var tm = obj as TypeManager;
			if (tm == null) {
				return false;
			}

			if (tm.internal_types.Count != internal_types.Count) {
				return false;
			}

			Type t;
			foreach (var index in internal_types.Keys) {
				if (!tm.internal_types.TryGetValue(index, out t)) {
					return false;
				}
				if (!t.Equals(internal_types[index])) {
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Reparents this manager to new_parent and rebuilds its contents from clones of t's types
		/// and typedefs. Each cloned type goes through addType, so it gets new_parent as its
		/// Parent.
		/// </summary>
		public void copyFrom(TypeManager t, Interface new_parent)
		{
			host = new_parent;
			internal_types.Clear();
			typedefs.Clear();
			foreach (var it in t.internal_types) {
				addType(it.Value.clone(host));
			}
			foreach (var td in t.typedefs) {
				addTypedef(td.clone());
			}
		}

		/// <summary>
		/// Lets each type release itself, then drops the host reference and all stored types and
		/// typedefs.
		/// </summary>
		public void die()
		{
			host = null;
			foreach (var it in internal_types) {
				it.Value.die();
			}
			internal_types.Clear();
			typedefs.Clear();
		}

		public void addTypedef(Typedef td)
		{
			typedefs.Add(td);
		}

		/// <summary>
		/// Parent is set before the lookup, so a returned type always belongs to this host. When a
		/// type with the same name is already registered, an equal one is returned in place of t
		/// and t is discarded. An unequal one is reported and null is returned. Callers such as
		/// load treat that null as a failure.
		/// </summary>
		public Type addType(Type t)
		{
			t.Parent = host;
			Type outT;

			if (internal_types.TryGetValue(t.Name, out outT)) {
				if (outT.Equals(t)) {
					return outT;
				} else {
					Ouroboros.Instance.error("Ошибка. Интерфейс '" + host.Name + "' уже имеет тип с именем '" + t.Name + "'");
					return null;
				}
			}

			internal_types.Add(t.Name, t);

			return t;
		}

		/// <summary>
		/// Assigns IDs first so that validation sees final IDs. The returned count adds ID errors
		/// to per-type validation errors.
		/// </summary>
		public int checkAllType()
		{
			int err = 0;
			err += assignTypeID();
			foreach (var i in internal_types) {
				err += i.Value.validate();
			}
			return err;
		}

		/// <summary>
		/// Keeps going after a failure so that all typedefs are attempted. It then clears the list,
		/// so later by-name creation through createType finds nothing and reports the name as
		/// missing.
		/// </summary>
		public bool createAllType()
		{
			bool err = true;
			string s;
			foreach (var t in typedefs) {
				if (t.name != null && createType(t, out s) == null) {
					err = false;
				}
			}
			typedefs.Clear();
			return err;
		}

		/// <summary>
		/// Uses the first typedef with a matching name. A null name is rejected with its own
		/// message.
		/// </summary>
		private Type createType(string type_name, out string err)
		{
			err = null;

			if (type_name == null) {
				err = "null - недопустимое имя типа";
				return null;
			}

			foreach (var t in typedefs) {
				if (t.name == type_name) {
					return createType(t, out err);
				}
			}

			err = "Интерфейс '" + host.Name + "' не содержит типа " + type_name;

			return null;
		}

		/// <summary>
		/// An alias resolves its target, clones it into this host, and takes the typedef's name.
		/// The ID is reset to -1 so that assignTypeID gives the alias a fresh one. A failed init
		/// sets err but does not call error. addType can still return null on a name conflict.
		/// </summary>
		private Type createType(Typedef td, out string err)
		{
			err = null;

			Type type = null;
			if (td.isTypedef) {
				type = resolve(td.TypeName, out err);
				if (type == null) {
					error(td, err);
					return null;
				}
				type = type.clone(host);
				type.Parent = host;
				type.Name = td.name;
				type.ID = -1;
			} else {
				type = Type.create(td.meta_type);
				if (type == null) {
					err = "Не могу создать тип " + td.name;
					error(td, err);
					return null;
				}
				type.Parent = host;
			}

			if (!type.init(td, this)) {
				err = "Ошибка при загрузке типа " + td.name;
				return null;
			}
			type = addType(type);
			td.clear();
			return type;
		}

		/// <summary>
		/// Example: typedef A refers to B and B refers to A. Building A adds "A" to the set, and
		/// building B then resolves A. A is not stored yet and "A" is in the set, so a cycle error
		/// is returned. The finally block removes the name even when creation throws.
		/// </summary>
		public Type external_resolve(string type_name, Interface requester, out string err)
		{
			err = null;
			var t = this[type_name];
			if (t == null) {
				// A match here means the name is already being built on demand by this manager,
				// which signals a cycle of dependencies.
				if (external_resolved_type_names.Contains(type_name)) {
					err = "Обнаружена циклическая зависимость для типа '" + type_name + "' в интерфейсе " + host.Name;
					return null;
				}
				external_resolved_type_names.Add(type_name);
				try {
					t = createType(type_name, out err);
				} finally {
					external_resolved_type_names.Remove(type_name);
				}
				if (t == null) {
					return null;
				}
			}
			return t;
		}

		/// <summary>
		/// A type from another interface is looked up by the qualified name "Interface.Type". A
		/// type from the host interface keeps its bare name.
		/// </summary>
		public Type import(Type t)
		{
			if (t == null) {
				return null;
			}
			string err_msg;
			var type_name = host == t.Parent ? t.Name : t.Parent.Name + "." + t.Name;
			var r = import(type_name, out err_msg, null);
			if (r == null) {
				Ouroboros.Instance.error("Ошибка разрешения типов: " + err_msg);
			}
			return r;
		}

		/// <summary>
		/// If the resolved instance is the very one stored here under its name, it is returned as
		/// is. Otherwise a clone with ID -1, optionally renamed to local_name, is added. That clone
		/// can come back as an existing equal type, or as null on a conflict.
		/// </summary>
		public Type import(string type_name, out string err_msg, string local_name = null)
		{
			Type new_t = resolve(type_name, out err_msg);
			if (new_t == null) {
				return null;
			}
			//если интерфейсы совпадают
			if (this[new_t.Name] == new_t) {
				return new_t;
			}

			new_t = new_t.clone(host);
			if (new_t != null) {
				new_t.ID = -1;	//Обрезаем ID
				new_t.Name = local_name ?? new_t.Name;	// Переименовываем
				new_t = addType(new_t);
			}
			return new_t;
		}

		/// <summary>
		/// A type already owned by the host is returned unchanged. A foreign type is cloned under a
		/// mangled name built from its interface and type names, with flags set to skip overriding
		/// and code generation.
		/// </summary>
		public Type importSuperType(Type t)
		{
			if (t == null) {
				return null;
			}

			//если интерфейсы совпадают
			if (host == t.Parent) {
				return t;
			}

			Type new_t = t.clone(host);
			if (new_t != null) {
				new_t.ID = -1;	//Обрезаем ID
				new_t.Name = Type.makeMangledName(t.Parent.Name, t.Name); // Переименовываем
				new_t.Flags.add(Type.TypeFlags.SkipOverriding);		// Включаем флажки
				new_t.Flags.add(Type.TypeFlags.SkipCodeGeneration);
				new_t = addType(new_t);
			}
			if (new_t == null) {
				Ouroboros.Instance.error("Ошибка импорта типа: " + t.FullName);
			}
			return new_t;
		}

		/// <summary>
		/// A bare name is tried in this order: stored types, interface 0's manager (which may build
		/// the type from its own typedefs), and then this manager's own typedefs. err_msg holds the
		/// message from the last attempt. A dotted name uses only its first two parts: an interface
		/// name, or else a device whose private interface is used.
		/// </summary>
		public Type resolve(string type_name, out string err_msg)
		{
			err_msg = null;
			string[] names = type_name.Split('.');
			Type new_t = null;

			if (names.Length == 1) {
				new_t = this[names[0]];
				if (new_t != null) {
					return new_t;
				}
				new_t = Ouroboros.Instance.getInterface(0).TypeManager.external_resolve(names[0], host, out err_msg);
				if (new_t != null) {
					return new_t;
				}
				new_t = createType(names[0], out err_msg);
				if (new_t != null) {
					return new_t;
				}
			} else {
				Interface interf = Ouroboros.Instance.getInterface(names[0]);
				if (interf == null) {
					Device dev = Ouroboros.Instance.getDevice(names[0]);
					if (dev == null) {
						err_msg = "Префикс типа '" + type_name + "' ссылается на неизвестный интерфейс '" + names[0] + "'";
						return null;
					}
					interf = dev.PrivateInterface;
				}
				// The target manager marks the name as in flight so that external_resolve can
				// detect a cycle.
				new_t = interf.TypeManager.external_resolve(names[1], host, out err_msg);

				if (new_t != null) {
					return new_t;
				}
			}
			return null;
		}

		public int validateAttribute()
		{
			int err = 0;
			foreach (var i in internal_types) {
				err += i.Value.validateAttribute();
			}
			return err;
		}

		public Type this[string name]
		{
			get
			{
				Type t;
				internal_types.TryGetValue(name, out t);
				return t;
			}
		}

		/// <summary>
		/// Performs a linear scan and returns the first type with that ID, or null. Types still at
		/// -1 can only be found by asking for -1.
		/// </summary>
		public Type this[int id]
		{
			get
			{
				foreach (var i in internal_types) {
					if (i.Value.ID == id) {
						return i.Value;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Returns the dictionary enumerator itself, so adding or removing types during the walk
		/// invalidates it.
		/// </summary>
		public Dictionary<string, Type>.Enumerator getFirstType()
		{
			return internal_types.GetEnumerator();
		}

		public IEnumerable<Type> allTypes { get { return internal_types.Values; } }

		/// <summary>
		/// Iterates a snapshot of the values, so the dictionary can change during the loop without
		/// breaking enumeration. A failed override is counted and reported, and the loop continues
		/// with the remaining types.
		/// </summary>
		public bool overriding(Interface concrete_interface)
		{
			int err = 0;

			foreach (var type in new List<Type>(internal_types.Values)) {
				if (type == null) {
					return false;	//что то пошло не так
				}
				if (type.isOverridingRequired()) {
					if (!type.overriding(concrete_interface)) {
						Ouroboros.Instance.error("Ошибка перегрузки типа: Не удалось найти перегруженный тип для " + type.Name);
						++err;					
					}
				}
			}
			return err == 0;
		} 

		public int Count { get { return internal_types.Count; } }

		/// <summary>
		/// Each pass saves every type whose dependencies are already saved, then removes it by
		/// swapping in the last element. The --i step makes the loop recheck the element that was
		/// swapped in. Any save resets the counter, and each pass adds one. After 1001 consecutive
		/// passes with no save, it prints the saved and unsaved names and throws.
		/// </summary>
		public void save(XWriteStream st)
		{
			Dictionary<string, Type> make_list = new Dictionary<string, Type>(internal_types.Count);
			List<Type> load_list = new List<Type>(internal_types.Values);

			st.open("typelist", internal_types.Count);
			int no_load_count = 0;
			while (load_list.Count != 0) {	//Проверка на нерезолвимую зависимость. Типы которы нельзя сохранить из за невозможности разрешить зависимости.
				no_load_count++;
				//Проверка типы
				for (int i = 0; i < load_list.Count; ++i) {
					Type t = load_list[i];
					if (t.isAllDependencesPresent(make_list)) {
						no_load_count = 0;
						t.save(st);
						make_list.Add(t.Name, t);
						load_list[i] = load_list[load_list.Count - 1];
						load_list.RemoveAt(load_list.Count - 1);
						--i;
					}
				}
				if (no_load_count > 1000) {
					//Вывод более полезной сообщение об ошибки.
					Console.WriteLine("\n*** save trace. Interface {0}.{1} \nСписок сохраненных типов", host.Parent.Name, host.Name);
					foreach (var it in make_list.Keys) {
						Console.WriteLine("\t{0}", it);
					}
					Console.WriteLine("Список типов с неразрезолвленными зависимостями:");
					foreach (var it in load_list) {
						Console.WriteLine("\t{0}", it.ToString());
					}
					throw new StoreException("Не удалось сохранить из за проблем с разрешением зависимостей типов в интерфейсе " + host.ToString());
				}
			}
			st.close();
		}

		/// <summary>
		/// The node's Tag gives the declared type count, and each child's Tag gives the child's
		/// metatype. Too few or too many children throws. Duplicates throw only when they are
		/// unequal, because addType returns the existing type for an equal one. Finally, the stream
		/// position is moved back to the typelist node's parent.
		/// </summary>
		public void load(XReadStream st)
		{			
			IXNode node = st.open("typelist");
			if (node == null) {
				st.undo();
				throw new StoreException("Отсутствует список типов в интерфейсе " + host.Name);
			}
			int count = node.Tag;

			IXNode child = node.Child;
			for (int i = 0; i < count; ++i) {
				if (child == null) {
					throw new StoreException("Oбнаружено меньше типов чем было заявлено");
				}
				st.Node = child;
				Type t = Type.create((MetaType)child.Tag);
				if (t == null) {
					throw new StoreException("Неизвестный идентификатор типа");
				}
				t.Parent = host;
				t.load(st);
				if (addType(t) == null) {
					throw new StoreException("Дублирование имени типа:" + t.Name);
				}
				child = child.Next;
			}
			if (child != null) {
				throw new StoreException("Найдено больше типов чем было заявлено");
			}
			st.Node = node.Parent;
		}

		// Назначение локальных ID для типов. Необходимо при сохранении интерфейса.
		public int assignTypeID()
		{
			// The first pass registers IDs that are already set, reporting any that are 1024 or
			// above and any duplicates. The second pass lets id_assign handle every type, and a
			// failure is reported as the interface having more than 1024 types. Finalized is set
			// even when errors were counted.
			int err = 0;
			ID_Assignator id_assign = new ID_Assignator(1024);

			foreach (var i in internal_types) {
				if (i.Value.ID >= 0) {		
					if (i.Value.ID >= 1024) {
						Ouroboros.Instance.error("Тип '" + i.Value.Parent.Name + "." + i.Value.Name + "' имеет неправильный ID " + i.Value.ID);
						++err;
					}	else
					if (!id_assign.register(i.Value)) {
						Ouroboros.Instance.error("Тип '" + i.Value.Parent.Name + "." + i.Value.Name + "' имеет неуникальный ID = " + i.Value.ID);
						++err;
					}
				}
			}
			foreach (var i in internal_types) {
				if (!id_assign.assign(i.Value)) {
					Ouroboros.Instance.error("Интерфейс '" + i.Value.Parent.Name + "' имеет больше 1024 типов.");
					++err;
				}
			}
			Finalized = true;
			return err;
		}

		#region Код для операций "агглютинизации" - соединения интерфейсов и дополнения устройств интерфейсами.

		public void agglutination(TypeManager src)
		{
			agglutination(typedefs, src.typedefs, "type");
		}

		/// <summary>
		/// Appends the same Typedef objects from src rather than clones. A name already present in
		/// dst throws and stops the merge partway, so typedefs added before it stay in dst.
		/// </summary>
		private void agglutination(List<Typedef> dst, List<Typedef> src, string name)
		{
			foreach (var it in src) {
				if (dst.FirstOrDefault(a => a.name == it.name) != null) {
					throw new Exception(string.Format("Части описания устройства {0} имеют {1} с одинаковыми именами {2}.", host.Name, name, it.name));
				}
				dst.Add(it);
			}
		}
		#endregion


		private HashSet<string> external_resolved_type_names;	//Имена типов, которые строятся по запросу. Необходимо для определения ошибочных зависимостей.

		private Interface host;
		/// <summary>
		/// Keyed by type name. addType keeps names unique here.
		/// </summary>
		private Dictionary<string, Type> internal_types;
		/// <summary>
		/// Typedefs that have not been built yet. createAllType empties the list, and
		/// createType(string) searches it.
		/// </summary>
		private List<Typedef> typedefs;

		/// <summary>
		/// Prefixes the message with the typedef's source line before reporting it.
		/// </summary>
		private void error(Typedef td, string text)
		{
			string str = "Ошибка в строке " + td.src_line + ": ";
			Ouroboros.Instance.error(str + text);
		}
	}
}

/*
 * Writes a plain-text dump of devices, interfaces and their members into a StringStream. The path
 * overload splits a dotted path into device, interface, member class and member name, and resolves
 * each part in turn. Each lookup logs and returns null on a miss, and later steps pass that null
 * along, so a failure reaches the end as false. The Object overload dispatches on MetaType to the
 * typed overloads. Every typed overload starts with the common header from objects. The Interface
 * overload recurses through all members via ifc, and the Device overload ends by rendering the
 * private interface.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tormeno.UDDB.Libs;

namespace Tormeno.UDDB
{
	public class OuroborosRender
	{
		static OuroborosRender()
		{ }

		/// <summary>
		/// The number of dot-separated parts picks the depth. For example, "Dev.Ifc.method.Run"
		/// gives four parts and renders the single method named Run, while "Dev.Ifc.method" renders
		/// every method. Five or more parts match no case, so obj stays null and the result is
		/// false.
		/// </summary>
		public static bool render(Ouroboros db, string path, StringStream dest)
		{
			// Logs the unknown name and returns null, so the chained calls below see null.
			Func<string, Device> get_device = (name) =>
			{
				Device dev = db.getDevice(name);
				if (dev == null) {
					db.log("Нет устройства с именем " + name);
					return null;
				}
				return dev;
			};

			// A null device is passed through without logging again, so only the first failing
			// step of a path is reported.
			Func<Device, string, Interface> get_interface = (device, name) => {
				if (device == null) {
					return null;
				}
				Interface ifc = device.getInterface(name);
				if (ifc == null) {
					db.log("Устройство " + device.Name + " не имеет интерфейса с именем " + name);
					return null;
				}
				return ifc;
			};

			// Maps the third path part to one of the interface's member collections. An
			// unrecognised class name is logged and yields null, which makes a three-part path
			// return false.
			Func<Interface, string, IEnumerable<Tormeno.UDDB.Object>> obj_list = (ifc, class_name) => {
				if (ifc == null) {
					return null;
				}
				IEnumerable<Tormeno.UDDB.Object>  list = null;
				switch (class_name) {
					case "method": list = ifc.AllMethods.TryCast<Tormeno.UDDB.Object>(); break;
					case "property": list = ifc.AllProperties.TryCast<Tormeno.UDDB.Object>(); break;
					case "event": list = ifc.AllEvents.TryCast<Tormeno.UDDB.Object>(); break;
					case "define": list = ifc.AllDefines.TryCast<Tormeno.UDDB.Object>(); break;
					case "type": list = ifc.AllTypes.TryCast<Tormeno.UDDB.Object>(); break;
					default: db.log("Неизвестный класс элементов " + class_name); break;
				}
				return list;
			};

			// Performs a linear search for the first element whose Name matches exactly. A null
			// list returns null quietly, because the earlier step has already logged. A list with
			// no match logs that the name was not found.
			Func<IEnumerable<Tormeno.UDDB.Object>, string, Tormeno.UDDB.Object> select_element_by_name = (list, name) => {

				if (list == null) {
					return null;
				}

				foreach (var i in list) {
					if (i.Name == name) {
						return i;
					}
				}

				db.log("Не найден элемент с именем " + name);
				return null;
			};

			Tormeno.UDDB.Object obj = null;
			// Split always yields at least one part, so an empty path is treated as a one-part
			// device name.
			string[] s = path.Split('.');
			switch (s.Length) {
				case 1: {
					obj = get_device(s[0]);
				} break;
				case 2: {
					obj = get_interface(get_device(s[0]), s[1]);
				} break;
				case 3: {
					// The three-part case returns from here. It gives false only when the list is
					// null. An empty list still returns true with nothing written.
					var list = obj_list(get_interface(get_device(s[0]), s[1]), s[2]);
					if (list == null) {
						return false;
					}
					foreach (var el in list) {
						render(el, dest);
					}
					return true;
				}
				case 4: {
					obj = select_element_by_name(obj_list(get_interface(get_device(s[0]), s[1]), s[2]), s[3]);
				} break;
			}

			return obj != null && render(obj, dest);
		}

		/// <summary>
		/// obj must be non-null, since MetaType is read before any check. Metatypes not listed
		/// here, such as Integer or Struct, fall to the default branch. There they render as a Type
		/// when the cast succeeds and otherwise return false.
		/// </summary>
		public static bool render(Tormeno.UDDB.Object obj, StringStream dest)
		{
			switch (obj.MetaType) {
				case MetaType.Interface: return render(obj as Interface, dest);
				case MetaType.Device: return render(obj as Device, dest);
				case MetaType.Property: return render(obj as Property, dest);
				case MetaType.Method: return render(obj as Method, dest);
				case MetaType.Event: return render(obj as Event, dest);
				case MetaType.Define: return render(obj as Define, dest);
				default:
					return (obj as Type) != null && render(obj as Type, dest);
			}
		}

		/// <summary>
		/// Returns false for null, which lets the Device overload pass a missing private interface
		/// without checking it. Output is the common header, the ID, and then the member sections
		/// from ifc.
		/// </summary>
		public static bool render(Interface ic, StringStream dest)
		{
			if (ic == null) {
				return false;
			}
			objects(ic, dest);
			dest.push("ID: ");
			dest.push(ic.ID);
			dest.push('\n');
			ifc(ic, dest);
			return true;
		}

		public static bool render(Device dev, StringStream dest)
		{
			if (dev == null) {
				return false;
			}
			objects(dev, dest);
			dest.push("ID: ");
			dest.push(dev.ID.ToString());
			dest.push(" VID: ");
			dest.push(dev.VID.ToString());
			dest.push(" CID: ");
			dest.push(dev.CID.ToString());
			dest.push('\n');
			dest.push("Version: ");
			dest.push(dev.Version.ToString());
			dest.push('\n');

			//Внедренные интерфейсы
			dest.push("* Embedded interfaces\n");
			// Probes interface indices 0 through 254 and prints the name of each one that is
			// present.
			for (int i = 0; i < byte.MaxValue; ++i) {
				Interface ic = dev.getInterface(i);
				if (ic != null) {
					dest.push(ic.Name);
					dest.push('\n');
				}
			}

			//Приватный интерфейс
			render(dev.PrivateInterface, dest);

			return true;
		}

		/// <summary>
		/// Each member block ends with an extra newline, which leaves a blank line between
		/// consecutive members in a section.
		/// </summary>
		public static bool render(Property p, StringStream s)
		{
			objects(p, s);
			elements(p, s);
			s.push("Const: ");
			s.push(p.Const.ToString());
			s.push('\n');
			s.push("Type: ");
			s.push(p.Type.Name);
			s.push(" - ");
			s.push(p.Type.ToString());
			s.push('\n');
			s.push("Declaration: ");
			s.push(p.ToString());
			s.push('\n');
			s.push('\n');
			return true;
		}

		public static bool render(Method p, StringStream s)
		{
			objects(p, s);
			elements(p, s);
			s.push("Result type: ");
			s.push(p.ReturnedType.Name);
			s.push(" - ");
			s.push(p.ReturnedType.ToString());
			s.push('\n');
			args(p.Args, s);
			s.push("Declaration: ");
			s.push(p.ToString());
			s.push('\n');
			s.push('\n');
			return true;
		}

		public static bool render(Event p, StringStream s)
		{
			objects(p, s);
			elements(p, s);
			args(p.Args, s);
			s.push("Declaration: ");
			s.push(p.ToString());
			s.push('\n');
			s.push('\n');
			return true;
		}

		public static bool render(Define p, StringStream s)
		{
			objects(p, s);
			elements(p, s);
			s.push("Type: ");
			s.push(p.Instance.Type.Name);
			s.push(" - ");
			s.push(p.Instance.Type.ToString());
			s.push("\nValue: ");
			// The value is written by the instance itself straight into the stream, between the
			// "Value:" label and the newline.
			p.Instance.serialize(s);
			s.push('\n');
			s.push("Declaration: ");
			s.push(p.ToString());
			s.push('\n');
			s.push('\n');
			return true;
		}

		/// <summary>
		/// Writes the common header followed by the metatype-specific details from type.
		/// </summary>
		public static bool render(Type p, StringStream s)
		{
			objects(p, s);
			type(p, s);
			s.push('\n');
			return true;
		}

		/// <summary>
		/// Writes five sections in a fixed order: properties, methods, events, defines and types.
		/// Each heading is written even when its section is empty. Each enumerator yields key-value
		/// pairs, and the Value's static type selects the matching render overload.
		/// </summary>
		private static void ifc(Interface ic, StringStream dest)
		{
			var property = ic.getFirstProperty();
			dest.push("\n* Propertys\n");
			while (property.MoveNext()) {
				render(property.Current.Value, dest);
			}

			var method = ic.getFirstMethod();
			dest.push("\n* Methods\n");
			while (method.MoveNext()) {
				render(method.Current.Value, dest);
			}

			var iEvent = ic.getFirstEvent();
			dest.push("\n* Events\n");
			while (iEvent.MoveNext()) {
				render(iEvent.Current.Value, dest);
			}

			var define = ic.getFirstDefine();
			dest.push("\n* Defines\n");
			while (define.MoveNext()) {
				render(define.Current.Value, dest);
			}

			var type = ic.getFirstType();
			dest.push("\n* Types\n");
			while (type.MoveNext()) {
				render(type.Current.Value, dest);
			}
		}

		/// <summary>
		/// Writes the header shared by every rendered object: metatype and quoted name, title,
		/// description, and then any attributes.
		/// </summary>
		private static void objects(Tormeno.UDDB.Object o, StringStream s)
		{
			s.push(o.MetaType.ToString());
			s.push(": '");
			s.push(o.Name);
			s.push('\'');
			s.push('\n');
			s.push("Title: ");
			s.push(o.Title);
			s.push('\n');
			s.push("Description: ");
			s.push(o.Desc);
			s.push('\n');
			attr(o, s);
		}

		/// <summary>
		/// Writes the fields shared by interface members: their ID and access level.
		/// </summary>
		private static void elements(Element e, StringStream s)
		{
			s.push("ID: ");
			s.push(e.ID);
			s.push('\n');
			s.push("Access: ");
			s.push(e.Level.ToString());
			s.push('\n');
		}

		/// <summary>
		/// Numbers arguments from one, so index 0 prints as "Argument 1". An empty list writes
		/// nothing.
		/// </summary>
		private static void args(ArgumentList lst, StringStream s)
		{
			for (int i = 0; i < lst.Count; ++i) {
				s.push("Argument ");
				s.push(i + 1);
				s.push(":\n  Name: ");
				s.push(lst.getName(i));
				s.push("\n  Type: ");
				s.push(lst.getType(i).Name);
				s.push(" - ");
				s.push(lst.getType(i).ToString());
				s.push('\n');
			}
		}

		/// <summary>
		/// Writes the "Attribute list" heading only when at least one attribute exists.
		/// </summary>
		private static void attr(Tormeno.UDDB.Object o, StringStream s)
		{
			if (o.Attr.Count > 0) {
				s.push("Attribute list");
				s.push("\n");
				for (int i = 0; i < o.Attr.Count; ++i) {
					s.push(o.Attr[i].ToString());
					s.push("\n");
				}
			}
		}

		/// <summary>
		/// Flags are printed only when non-empty. The switch adds fields per metatype. Metatypes
		/// without a case get only the ID and flags.
		/// </summary>
		private static void type(Type t, StringStream s)
		{
			s.push("ID: ");
			s.push(t.ID);
			s.push('\n');
			if (!t.Flags.IsEmpty) {
				s.push("Flags: ");
				// The cast to object selects the object overload of push for the flags value.
				s.push((object)t.Flags);
				s.push('\n');
			}
			switch (t.MetaType) {
				case MetaType.Array: { ArrayType a = t as ArrayType;
					s.push("Item count: ");
					s.push(a.Length);
					s.push('\n');
					s.push("Item type: ");
					s.push(a.ItemType.Name);
					s.push('\n');
				} break;

				case MetaType.Bitfield: { BitfieldType b = t as BitfieldType;
					s.push("Bitsize: ");
					s.push(b.Bitsize);
					s.push("\nUnit: ");
					s.push(b.Unit);
					s.push("\nItem count: ");
					s.push(b.FieldCount);
					s.push('\n');
					// Each bit field item gets its name, title, description, bit length, limits
					// and default, followed by its own attributes.
					for (int i = 0; i < b.FieldCount; ++i) {
						BitfieldItemType bin = b.getField(i);
						s.push("Item:'");
						s.push(bin.Name);
						s.push("'\n    title: ");
						s.push(bin.Title);
						s.push("\n    description: ");
						s.push(bin.Desc);
						s.push("\n    bitsize: ");
						s.push(bin.BitLength);
						s.push("\n    max: ");
						s.push(bin.Max);
						s.push("\n    min: ");
						s.push(bin.Min);
						s.push("\n    default: ");
						s.push(bin.Default);
						s.push('\n');
						attr(bin, s);
					}
					s.push('\n');
				} break;

				case MetaType.Enum: { EnumType e = t as EnumType;
					s.push("Bitsize: ");
					s.push(e.Bitsize);
					s.push("\nUnit: ");
					s.push(e.Unit);
					// A default variant is optional for enums, so its line is written only when
					// one is set.
					if (e.Default != null) {
						s.push("\nDefault: ");
						s.push(e.Default.Name);
					}
					s.push("\nItem count: ");
					s.push(e.VariantCount);
					s.push('\n');
					// getVariant is called once per printed field rather than cached in a local.
					for (int i = 0; i < e.VariantCount; ++i) {
						s.push("Item: '");
						s.push(e.getVariant(i).Name);
						s.push("'\n    title: ");
						s.push(e.getVariant(i).Title);
						s.push("\n    description: ");
						s.push(e.getVariant(i).Desc);
						s.push("\n    value: ");
						s.push(e.getVariant(i).Value);
						s.push('\n');
						attr(e.getVariant(i), s);
					}
					s.push('\n');
				} break;

				case MetaType.Struct: { StructType str = t as StructType;
					s.push("Item count: ");
					s.push(str.ItemCount);
					s.push('\n');
					for (int i = 0; i < str.ItemCount; ++i) {
						s.push("Item: '");
						s.push(str[i].Name);
						s.push("'\n    title: ");
						s.push(str[i].Title);
						s.push("\n    description: ");
						s.push(str[i].Desc);
						s.push("\n    type: ");
						s.push(str[i].Type.Name);
						s.push(" - ");
						s.push(str[i].Type.ToString());
						s.push('\n');
						attr(str[i], s);
					}
					s.push('\n');
				} break;

				case MetaType.Integer: { IntegerType intt = t as IntegerType;
					s.push("Bitsize: ");
					s.push(intt.Bitsize);
					s.push("\nSigned: ");
					s.push(intt.Signed);
					s.push("\nUnit: ");
					s.push(intt.Unit);
					s.push("\nMax: ");
					s.push(intt.Max);
					s.push("\nMin: ");
					s.push(intt.Min);
					s.push("\nDefault: ");
					s.push(intt.Default);
					s.push("\nToString: ");
					s.push(intt.ToString());
					s.push('\n');
				} break;

				case MetaType.FixedPoint: { FixedPointType f = t as FixedPointType;
					s.push("Bitsize: ");
					s.push(f.Bitsize);
					s.push("\nPrecision: ");
					s.push(f.Precision);
					s.push("\nUnit: ");
					s.push(f.Unit);
					s.push("\nMax: ");
					// Max, min and default are pushed together with the precision, using the push
					// overload that takes a precision argument.
					s.push(f.Max, f.Precision);
					s.push("\nMin: ");
					s.push(f.Min, f.Precision);
					s.push("\nDefault: ");
					s.push(f.Default, f.Precision);
					s.push('\n');
				} break;

				case MetaType.String: { StringType st = t as StringType;
					s.push("Length: ");
					s.push(st.Length);
					s.push('\n');
				} break;

				default: break;
			}
		}
	}
}

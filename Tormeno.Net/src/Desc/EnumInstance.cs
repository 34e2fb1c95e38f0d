/*
 * Holds a selection among the elements of an enumeration type as an index into that type's element
 * list, and exposes it by index, numeric value, name or name/value item. The setters look the
 * input up by linear search and either store the matching index or throw
 * InstanceArgumentException, leaving the old selection in place. Binary save/load goes through the
 * numeric value, using the underlying integer type's size and signedness. Text output writes the
 * name in human mode and the number otherwise. Equality and hashing both use the numeric value.
 */
using System;
using System.Dynamic;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;

using Tormeno.UDDB.Libs;
using Tormeno.Net.Libs;

namespace Tormeno.Net.Desc
{
	/// <summary>
	/// Экземпляр перечислимого типа, хранит индекс выбранного элемента
	/// </summary>
	public class EnumInstance : Instance
	{
		/// <summary>
		/// Position of the selected element; the setters only store indexes that were found in the
		/// type's element list.
		/// </summary>
		int element_index; // inner index of element on enum.items[]
		iEnumType type;

		#region Construction
		/// <summary>
		/// Создать новый экземпляр указанного потомка EnumType
		/// </summary>
		/// <param name="t">Тип перечисления, основа для создание экземпляра</param>
		public EnumInstance(iEnumType t)
		{
			type = t;
			// The type must be assigned first, because resetToDefault reads type.Default and the
			// element list.
			resetToDefault();
		}
		#endregion

		#region Other properties
		/// <summary>
		/// Установить значение параметра по индексу элемента (некорректные значения не поддерживаются)
		/// </summary>
		public int EnumIndex
		{
			get { return element_index; }
			set
			{
				if (value < 0 || value >= type.ElementCount)
					throw new InstanceArgumentException();
				element_index = value;
			}
		}

		/// <summary>
		/// Установить значение экземпляра по значению элемента
		/// </summary>
		public long EnumValue
		{
			get { return type.getElement(element_index).Value; }
			set
			{
				int i = getIndexByValue(value);
				if (i < 0)
					throw new InstanceArgumentException();
				element_index = i;
			}
		}

		/// <summary>
		/// Установить значение экземпляра по имени элемента
		/// </summary>
		public string EnumName
		{
			get { return type.getElement(element_index).Name; }
			set
			{
				for (int i = 0; i < type.ElementCount; i++)
				{
					if (value == type.getElement(i).Name)
					{
						element_index = i; return;
					}
				}
				throw new InstanceArgumentException();
			}
		}

		/// <summary>
		/// Получить пару имя/значение для текущего выбранного элемента
		/// </summary>
		public EnumTypeItem EnumItem
		{
			get { return type.getElement(element_index); }
			set
			{
				// Matches by Value only, so an item whose name differs but whose value exists in
				// this type is still accepted.
				int i = getIndexByValue(value.Value);
				if (i < 0)
					throw new InstanceArgumentException();
				element_index = i;
			}
		}

		/// <summary>
		/// Проверить корректность значения для данного типа
		/// </summary>
		/// <param name="item_value">Тестируемое значение</param>
		/// <returns>Корректность</returns>
		public bool validate(long item_value)
		{
			return getIndexByValue(item_value) >= 0;
		}

		/// <summary>
		/// Проверить корректность имени для данного типа
		/// </summary>
		/// <param name="item_name">Тестируемое имя</param>
		/// <returns>Корректность</returns>
		public bool validate(string item_name)
		{
			return getIndexByName(item_name) >= 0;
		}

		/// <summary>
		/// Получить числовое значение элемента по имени,
		/// попутно проверить корректность указанного имени
		/// </summary>
		/// <param name="item_name">Имя элемента</param>
		/// <param name="value">Результирующее значение (0, если имя некорректно)</param>
		/// <returns>Корректность имени</returns>
		public bool tryGetValue(string item_name, out long value)
		{
			value = 0;
			for (int i = 0; i < type.ElementCount; i++)
			{
				if (item_name == type.getElement(i).Name)
				{
					value = type.getElement(i).Value;
					return true;
				}
			}

			return false;
		}
		#endregion

		#region Instance implementation
		/// <summary>
		/// Класс экземпляра, потомок EnumType
		/// </summary>
		public override iType Class { get { return type; } }

		public override dynamic Value
		{
			// Returns the instance itself, not a primitive, so dynamic callers convert it through
			// TryConvert.
			get { return this; }
			set
			{
				// An int or long is treated as an element value, not an index: with elements A=10
				// and B=20, assigning 20 selects B.
				if (value is string) EnumName = value;
				else if (value is int || value is long) EnumValue = value;
				else if (value is Instance) copyFrom(value);
				else throw new InstanceTypeMissmatchException(value.ToString() + " not assignable to EnumInstance::" + Class.Name);
			}
		}

		public override void copyFrom(Instance o)
		{
			if (o is EnumInstance)
			{
				// Перенос индекса, если классы одинаковые
				if (o.Class.Equals(Class)) EnumIndex = (o as EnumInstance).EnumIndex;
				else EnumValue = (o as EnumInstance).EnumValue;
			}
			else if (o is IntegerInstance) EnumValue = (o as IntegerInstance).IntegerValue;
			else throw new InstanceTypeMissmatchException();
		}

		public override void parse(string value)
		{
			long v = 0;
			bool ok = false;
			try
			{
				// Text that parses as a long is taken as an element value, so "3" selects the
				// element whose value is 3, while "Red" falls through to a name lookup.
				v = long.Parse(value);
				ok = true;
			}
			catch
			{
				ok = false;
			}
			if (ok) EnumValue = v;
			else EnumName = value;
		}

		public override void render(StringStream dest)
		{
			if (dest.HumanMode)
				dest.push(type.getElement(element_index).Name);
			else dest.push(type.getElement(element_index).Value);
		}

		public override void resetToDefault()
		{
			if (type.Default == null)
			{
				element_index = 0;
			}
			else
			{
				int i = getIndexByValue(type.Default.Value);
				if (i < 0) throw new InstanceException("Некорректное значение по умолчанию для перечисления");
				element_index = i;
			}
		}

		public override void save(SerialStream st)
		{
			// Width and signedness come from the underlying integer type, so load must read with
			// the same settings.
			st.push_integer(EnumValue, type.UnderlayingType.Size, type.UnderlayingType.Signed);
		}

		public override void load(SerialStream st)
		{
			EnumValue = st.pop_integer(type.UnderlayingType.Size, type.UnderlayingType.Signed);
		}

		public override bool update(SerialStream st)
		{
			long v_was = EnumValue;
			// The new value is read before assignment; if it is not an element, EnumValue throws
			// and the selection stays unchanged.
			long v_new = st.pop_integer(type.UnderlayingType.Size, type.UnderlayingType.Signed);
			EnumValue = v_new;
			// Reports a change: previous value 2, read 5 gives true; read 2 gives false.
			return v_new != v_was;
		}

		/// <summary>
		/// Сохранить
		/// </summary>
		/// <param name="st">Буфер назначения</param>
		public override void save(StringStream st)
		{
			if (st.HumanMode)
				st.push(type.getElement(element_index).Name);
			else st.push(type.getElement(element_index).Value);
		}

		public override void load(StringStream st)
		{
			string checked_data;
			var t = st.pop_token(out checked_data);
			// Quoted strings and bare tokens are looked up as names, and integer digits as values.
			if (t == StringStream.Token.String ||
				 t == StringStream.Token.Token) EnumName = checked_data;
			else if (t == StringStream.Token.IntegerDigit) EnumValue = long.Parse(checked_data);
			else throw new InstanceSerializationException("Failed load '" + checked_data + "' as Enum value");
		}

		public override bool Equals(Instance other)
		{
			// Compares numeric values, so instances of different enum types, or an integer
			// instance, are equal when the numbers match.
			if (other is EnumInstance) return EnumValue == (other as EnumInstance).EnumValue;
			if (other is IntegerInstance) return EnumValue == (other as IntegerInstance).IntegerValue;
			return false;
		}

		public int getIndexByValue(long v)
		{
			// The first match wins, so with duplicate values the lowest index is returned; -1
			// means the value is absent.
			for (int i = 0; i < type.ElementCount; i++)
				if (v == type.getElement(i).Value) return i;
			return -1;
		}

		public int getIndexByName(string v)
		{
			for (int i = 0; i < type.ElementCount; i++)
				if (v == type.getElement(i).Name) return i;
			return -1;
		}

		public override string ToString()
		{
			return type.getElement(element_index).Name;
		}

		protected override int InternalGetHashCode()
		{
			return EnumValue.GetHashCode();
		}

		public override bool observe(iInstanceObserver observator)
		{
			return observator.enumeration(this);
		}

		public override bool TryConvert(ConvertBinder binder, out object result)
		{
			if (binder.ReturnType == typeof(long))
			{
				result = EnumValue;
				return true;
			}
			if (binder.ReturnType == typeof(int))
			{
				result = (int)EnumValue;
				return true;
			}
			if (binder.ReturnType == typeof(string))
			{
				result = EnumName;
				return true;
			}
			// Long, int, string and Instance targets are handled here; any other type goes to the
			// base conversion.
			if (binder.ReturnType == typeof(Instance))
			{
				result = this;
				return true;
			}
			return base.TryConvert(binder, out result);
		}
		#endregion
	}
}

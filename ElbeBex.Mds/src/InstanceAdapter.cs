/*
 * Extension helpers that read enum-style labels from model instances. Each method checks the
 * instance's class by meta type, then casts it to an enum type or to a bitfield type with an
 * associated enum, whose elements map numeric values to titles. The single-value lookups return
 * the title of the element that matches the current value. The key-value lookups return the whole
 * value-to-title table. Each method returns null when the class kind does not match.
 */
using System.Collections.Generic;
using System.Linq;
using Tormeno.Net.Desc;

namespace ElbeBex.Mds
{
	public static class InstanceAdapter
	{
		#region Methods
		public static string GetDisplayName(this Instance instance)
		{
			return instance.Title;
		}

		/// <summary>
		/// Returns null unless the instance is a bitfield item (an integer) with an associated enum, or when no
		/// element matches its value.
		/// </summary>
		public static string GetBitfieldStringValue(this Instance instance)
		{
			string ret = null;
			if (instance.Class.MetaType == eMetaType.Integer)
			{
				var bitfieldTypeItem = instance.Class as BitfieldTypeItem;

				if (bitfieldTypeItem?.AssocEnum != null)
				{
					var et = bitfieldTypeItem.AssocEnum;
					// The direct cast throws if an integer meta type ever comes with an instance
					// that is not an IntegerInstance.
					ret = GetCurrentItemName((IntegerInstance) instance, et);
				}
			}
			return ret;
		}

		public static string GetEnumStringValue(this Instance instance)
		{
			string ret = null;
			if (instance.Class.MetaType == eMetaType.Enum)
			{
				var et = instance.Class as EnumType;
				var enumInst = (EnumInstance) instance;
				if (et != null)
					ret = et.Elements.FirstOrDefault(a => a.Value == enumInst.EnumValue)?.Title;
			}
			return ret;
		}


		private static string GetCurrentItemName(IntegerInstance instance, EnumType type)
		{
			var val = instance.IntegerValue;
			// The first element whose value equals the instance's integer wins; no match gives
			// null.
			return type.Elements.FirstOrDefault(a => a.Value == val)?.Title;
		}



		public static IDictionary<int, string> GetBitfieldKeyValue(this Instance instance)
		{
			if (instance.Class.MetaType != eMetaType.Integer)
				return null;
			var bti = instance.Class as BitfieldTypeItem;
			var et = bti?.AssocEnum;
			if (et == null)
				return null;
			// ToDictionary throws if two elements share the same value after the cast to int.
			return et.Elements.ToDictionary(a => (int) a.Value, a => a.Title);
		}

		public static IDictionary<int, string> GetEnumKeyValue(this Instance instance)
		{
			if (instance.Class.MetaType != eMetaType.Enum)
				return null;
			var et = instance.Class as EnumType;
			if (et == null)
				return null;
			return et.Elements.ToDictionary(a => (int) a.Value, a => a.Title);
		}

		#endregion
	}
}

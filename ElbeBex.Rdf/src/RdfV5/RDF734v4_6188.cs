using System;
using System.Linq;
using Tormeno.Net.Desc;
using Net.Services;

namespace ElbeBex.Rdf.RdfV5 {

/// <summary>
/// Wraps a report holding the bearing list and four state enums; every property reads and writes
/// through the wrapped instance rather than holding its own copy.
/// </summary>
public class SPelengAdvV4 : UrbType, IEquatable<SPelengAdvV4>
{
	private APelengListV4 _Peleng;

	//<summary>Создать Urb описание новое описание для типа</summary>
	//<param name="instance">Экземпляр данных UDDB, на который опирается описание.</param>
	public SPelengAdvV4(Instance instance) : base(instance)
	{ }
	
	/// <summary>
	/// Leaves the wrapped instance unset; members that use it are only usable once the base type
	/// supplies one.
	/// </summary>
	public SPelengAdvV4() { }

	//<summary>Создать копию описания вместе с данными UDDB</summary>
	public SPelengAdvV4 Clone()
	{
		// The copy wraps a cloned instance, so changes made through it do not touch this object's
		// data; the cached Peleng wrapper is not carried over and is built afresh on first read.
		return new SPelengAdvV4(_instance.clone());
	}

	//<summary>Получить urb класс, в котором находятся метаданные сгенерированного класса.</summary>
	public StructType GetUrbClass()
	{
		// The cast throws if the instance is not backed by a struct type; the Validate method
		// checks that shape.
		return (StructType)_instance.Class;
	}
	
	//<summary>The hash code.</summary>
	public override int GetHashCode() { return _instance.GetHashCode(); }

	//<summary>Determines whether the specified <see cref="RdfV5.SPelengAdvV4" /> is equal to this instance.</summary>
	//<param name="obj">The <see cref="RdfV5.SPelengAdvV4" /> to compare with this instance.</param>
	//<returns>
	//  <c>true</c> if the specified <see cref="RdfV5.SPelengAdvV4" /> is equal to this instance; otherwise, <c>false</c>.</returns>
	public override bool Equals(object obj)
	{
		//Если другого объекта не существует - уходим сразу
		if (obj == null)
			return false;
		
		//Если ссылки указывают на одну и ту же область памяти - это так же самое
		if (ReferenceEquals(this, obj))
			return true;
		
		//Если типы объектов различаются - объекты не равны
		if (obj.GetType() != GetType())
			return false;
		
		// The type check above stops a derived wrapper over the same instance from comparing equal
		// to this one.
		return Equals((SPelengAdvV4)obj);
	}

	//<summary>Determines whether the specified <see cref="RdfV5.SPelengAdvV4" /> is equal to this instance.</summary>
	//<param name="other">The <see cref="RdfV5.SPelengAdvV4" /> to compare with this instance.</param>
	//<returns><c>true</c> if the specified <see cref="RdfV5.SPelengAdvV4" /> is equal to this instance; otherwise, <c>false</c>.</returns>
	public bool Equals(SPelengAdvV4 other)
	{
		//Если другого объекта не существует - уходим сразу
		if (other == null)
			return false;
		
		//Если ссылки указывают на одну и ту же область памяти - это так же самое
		if (ReferenceEquals(this, other))
			return true;
		
		// Equality and the hash code both defer to the wrapped instance, so two wrappers over
		// equal data are equal even when they are distinct objects.
		return _instance.Equals(other._instance);
	}

	public static bool operator ==(SPelengAdvV4 left, SPelengAdvV4 right)
	{
		// The static object.Equals handles null on either side and then calls the override, so
		// comparing two nulls gives true and comparing with one null gives false.
		return Equals(left, right);
	}

	public static bool operator !=(SPelengAdvV4 left, SPelengAdvV4 right)
	{
		return !Equals(left, right);
	}

	//<summary>Валидация кода сгенерированного для типа.</summary>
	[System.ComponentModel.Localizable(false)]
	public static void ValidateGeneratedTypeWithUddb(iType type)
	{
		// Fails on the first mismatch, so later differences only appear after this one is
		// resolved.
		if (type.Name != "sPelengAdvV4")
		{
			throw new Exception($"UDDB type name not equal with generated. UDDB({type.Name})!=C#(sPelengAdvV4)");
		}
		var structType = (iStructType)type;
		var urbElements = new System.Collections.Generic.HashSet<string>(structType.Items.Select(d => d.Name));
		// The names must match exactly as a set, in either direction: an extra or missing element
		// in the data type fails here, before any per-element check, so getItem below can assume
		// each name exists.
		var generatedElements = new System.Collections.Generic.HashSet<string>(new [] {"peleng","integralEvaluation","switchState","MuDu","selfControlState"});
		if (!urbElements.SetEquals(generatedElements))
		{
			throw new Exception($"UDDB struct type 'RDF734v4.RDF734v4.sPelengAdvV4' not equal C# generated type SPelengAdvV4 by elements name. UDDB({ string.Join(",", urbElements)})!=C#({ string.Join(",", generatedElements)}) ");
		}
		// For each element both the meta type and the type name are checked; the name alone would
		// not show a kind mismatch and the kind alone would not show a different type.
		if (structType.getItem("peleng").Type.MetaType != eMetaType.Array)
		{
			throw new Exception($"UDDB element 'peleng' of struct 'RDF734v4.RDF734v4.sPelengAdvV4' has wrong metatype. Want 'Array' , get '{structType.getItem("peleng").Type.MetaType}' ");
		}
		if (structType.getItem("peleng").Type.Name != "aPelengListV4")
		{
			throw new Exception($"UDDB element 'peleng' of struct 'RDF734v4.RDF734v4.sPelengAdvV4' has wrong type name. Want 'aPelengListV4' , get '{structType.getItem("peleng").Type.Name}' ");
		}
		if (structType.getItem("integralEvaluation").Type.MetaType != eMetaType.Enum)
		{
			throw new Exception($"UDDB element 'integralEvaluation' of struct 'RDF734v4.RDF734v4.sPelengAdvV4' has wrong metatype. Want 'Enum' , get '{structType.getItem("integralEvaluation").Type.MetaType}' ");
		}
		if (structType.getItem("integralEvaluation").Type.Name != "eAlarmState")
		{
			throw new Exception($"UDDB element 'integralEvaluation' of struct 'RDF734v4.RDF734v4.sPelengAdvV4' has wrong type name. Want 'eAlarmState' , get '{structType.getItem("integralEvaluation").Type.Name}' ");
		}
		if (structType.getItem("switchState").Type.MetaType != eMetaType.Enum)
		{
			throw new Exception($"UDDB element 'switchState' of struct 'RDF734v4.RDF734v4.sPelengAdvV4' has wrong metatype. Want 'Enum' , get '{structType.getItem("switchState").Type.MetaType}' ");
		}
		if (structType.getItem("switchState").Type.Name != "eSwitchState")
		{
			throw new Exception($"UDDB element 'switchState' of struct 'RDF734v4.RDF734v4.sPelengAdvV4' has wrong type name. Want 'eSwitchState' , get '{structType.getItem("switchState").Type.Name}' ");
		}
		if (structType.getItem("MuDu").Type.MetaType != eMetaType.Enum)
		{
			throw new Exception($"UDDB element 'MuDu' of struct 'RDF734v4.RDF734v4.sPelengAdvV4' has wrong metatype. Want 'Enum' , get '{structType.getItem("MuDu").Type.MetaType}' ");
		}
		if (structType.getItem("MuDu").Type.Name != "eUrbMuDu")
		{
			throw new Exception($"UDDB element 'MuDu' of struct 'RDF734v4.RDF734v4.sPelengAdvV4' has wrong type name. Want 'eUrbMuDu' , get '{structType.getItem("MuDu").Type.Name}' ");
		}
		if (structType.getItem("selfControlState").Type.MetaType != eMetaType.Enum)
		{
			throw new Exception($"UDDB element 'selfControlState' of struct 'RDF734v4.RDF734v4.sPelengAdvV4' has wrong metatype. Want 'Enum' , get '{structType.getItem("selfControlState").Type.MetaType}' ");
		}
		if (structType.getItem("selfControlState").Type.Name != "SelfControlState")
		{
			throw new Exception($"UDDB element 'selfControlState' of struct 'RDF734v4.RDF734v4.sPelengAdvV4' has wrong type name. Want 'SelfControlState' , get '{structType.getItem("selfControlState").Type.Name}' ");
		}
	}

	[System.ComponentModel.Localizable(false)]
	public APelengListV4 Peleng { get { return _Peleng ?? (_Peleng = new APelengListV4(_instance.getItem("peleng"))); }}
	[System.ComponentModel.Localizable(false)]
	public EAlarmStateEnum IntegralEvaluation { get { return EAlarmStateHelper.DeserializeFrom(IntegralEvaluationInstance); } set { EAlarmStateHelper.SerializeTo(IntegralEvaluationInstance, value); }}
	public EnumInstance IntegralEvaluationInstance { get { return (EnumInstance)_instance.getItem("integralEvaluation"); } }
	public EnumType IntegralEvaluationClass { get { return (EnumType)IntegralEvaluationInstance.Class; } }
	[System.ComponentModel.Localizable(false)]
	public ESwitchStateEnum SwitchState { get { return ESwitchStateHelper.DeserializeFrom(SwitchStateInstance); } set { ESwitchStateHelper.SerializeTo(SwitchStateInstance, value); }}
	public EnumInstance SwitchStateInstance { get { return (EnumInstance)_instance.getItem("switchState"); } }
	public EnumType SwitchStateClass { get { return (EnumType)SwitchStateInstance.Class; } }
	[System.ComponentModel.Localizable(false)]
	public EUrbMuDuEnum MuDu { get { return EUrbMuDuHelper.DeserializeFrom(MuDuInstance); } set { EUrbMuDuHelper.SerializeTo(MuDuInstance, value); }}
	public EnumInstance MuDuInstance { get { return (EnumInstance)_instance.getItem("MuDu"); } }
	public EnumType MuDuClass { get { return (EnumType)MuDuInstance.Class; } }
	[System.ComponentModel.Localizable(false)]
	public SelfControlStateEnum SelfControlState { get { return SelfControlStateHelper.DeserializeFrom(SelfControlStateInstance); } set { SelfControlStateHelper.SerializeTo(SelfControlStateInstance, value); }}
	public EnumInstance SelfControlStateInstance { get { return (EnumInstance)_instance.getItem("selfControlState"); } }
	public EnumType SelfControlStateClass { get { return (EnumType)SelfControlStateInstance.Class; } }
}
	

/// <summary>
/// Wraps the bearing list array, whose items are exposed as SPelengSliceV4 by index.
/// </summary>
public class APelengListV4 : UrbType, IEquatable<APelengListV4>
{
	//<summary>Создать Urb описание новое описание для типа</summary>
	//<param name="instance">Экземпляр данных UDDB, на который опирается описание.</param>
	public APelengListV4(Instance instance) : base(instance)
	{ }
	
	public APelengListV4() { }

	//<summary>Создать копию описания вместе с данными UDDB</summary>
	public APelengListV4 Clone()
	{
		return new APelengListV4(_instance.clone());
	}

	//<summary>Получить urb класс, в котором находятся метаданные сгенерированного класса.</summary>
	public ArrayType GetUrbClass()
	{
		return (ArrayType)_instance.Class;
	}
	
	//<summary>Returns a string that represents the current object.</summary>
	//<returns>A string that represents the current object.</returns>
	public override string ToString() { return _instance.ToString(); }

	//<summary>The hash code.</summary>
	public override int GetHashCode() { return _instance.GetHashCode(); }

	//<summary>Determines whether the specified <see cref="RdfV5.APelengListV4" /> is equal to this instance.</summary>
	//<param name="obj">The <see cref="RdfV5.APelengListV4" /> to compare with this instance.</param>
	//<returns>
	//  <c>true</c> if the specified <see cref="RdfV5.APelengListV4" /> is equal to this instance; otherwise, <c>false</c>.</returns>
	public override bool Equals(object obj)
	{
		//Если другого объекта не существует - уходим сразу
		if (obj == null)
			return false;
		
		//Если ссылки указывают на одну и ту же область памяти - это так же самое
		if (ReferenceEquals(this, obj))
			return true;
		
		//Если типы объектов различаются - объекты не равны
		if (obj.GetType() != GetType())
			return false;
		
		return Equals((APelengListV4)obj);
	}

	//<summary>Определить равно ли описание UDDB описанию массива</summary>
	//<param name="other">данные даные для сравнения.</param>
	//<returns>Результат сравнения</returns>
	public bool Equals(APelengListV4 other)
	{
		//Если другого объекта не существует - уходим сразу
		if (other == null)
			return false;
		
		//Если ссылки указывают на одну и ту же область памяти - это так же самое
		if (ReferenceEquals(this, other))
			return true;
		
		return _instance.Equals(other._instance);
	}

	//<summary>Длина массива UDDB..</summary>
	public int Length
	{
		// Reads the item count of the instance, while the setter casts to ArrayInstance and throws
		// InvalidCastException if the instance is some other kind.
		get { return _instance.ItemsCount; }
		set	{ ((ArrayInstance)_instance).Length = value; }
	}

	//<summary>Валидация кода сгенерированного для типа.</summary>
	[System.ComponentModel.Localizable(false)]
	public static void ValidateGeneratedTypeWithUddb(iType type)
	{
		if (type.Name != "aPelengListV4")
		{
			throw new Exception($"UDDB type name not equal with generated. UDDB({type.Name})!=C#(aPelengListV4)");
		}
		var arrayType = (iArrayType)type;
		// Only the item kind is checked to be a struct; its name and fields are not, so
		// SPelengSliceV4.ValidateGeneratedTypeWithUddb has to be run separately on the item type.
		if (arrayType.ItemType.MetaType != eMetaType.Struct)
		{
			throw new Exception($"UDDB array item type of 'RDF734v4.RDF734v4.aPelengListV4' not equal C# generated type APelengListV4. UDDB({arrayType.ItemType.MetaType})!=C#({eMetaType.Struct}) ");
		}
	}

	//<summary>Элемент массива UDDB по индексу</summary>
	[System.ComponentModel.Localizable(false)]
	public SPelengSliceV4 this[int index] { get { return new SPelengSliceV4(_instance.getItem(index)); } }

	public static bool operator ==(APelengListV4 left, APelengListV4 right)
	{
		return Equals(left, right);
	}

	public static bool operator !=(APelengListV4 left, APelengListV4 right)
	{
		return !Equals(left, right);
	}
}
	

/// <summary>
/// Wraps one bearing entry with age, frequency, bearing, channel and input level.
/// </summary>
public class SPelengSliceV4 : UrbType, IEquatable<SPelengSliceV4>
{
	//<summary>Создать Urb описание новое описание для типа</summary>
	//<param name="instance">Экземпляр данных UDDB, на который опирается описание.</param>
	public SPelengSliceV4(Instance instance) : base(instance)
	{ }
	
	public SPelengSliceV4() { }

	//<summary>Создать копию описания вместе с данными UDDB</summary>
	public SPelengSliceV4 Clone()
	{
		return new SPelengSliceV4(_instance.clone());
	}

	//<summary>Получить urb класс, в котором находятся метаданные сгенерированного класса.</summary>
	public StructType GetUrbClass()
	{
		return (StructType)_instance.Class;
	}
	
	//<summary>The hash code.</summary>
	public override int GetHashCode() { return _instance.GetHashCode(); }

	//<summary>Determines whether the specified <see cref="RdfV5.SPelengSliceV4" /> is equal to this instance.</summary>
	//<param name="obj">The <see cref="RdfV5.SPelengSliceV4" /> to compare with this instance.</param>
	//<returns>
	//  <c>true</c> if the specified <see cref="RdfV5.SPelengSliceV4" /> is equal to this instance; otherwise, <c>false</c>.</returns>
	public override bool Equals(object obj)
	{
		//Если другого объекта не существует - уходим сразу
		if (obj == null)
			return false;
		
		//Если ссылки указывают на одну и ту же область памяти - это так же самое
		if (ReferenceEquals(this, obj))
			return true;
		
		//Если типы объектов различаются - объекты не равны
		if (obj.GetType() != GetType())
			return false;
		
		return Equals((SPelengSliceV4)obj);
	}

	//<summary>Determines whether the specified <see cref="RdfV5.SPelengSliceV4" /> is equal to this instance.</summary>
	//<param name="other">The <see cref="RdfV5.SPelengSliceV4" /> to compare with this instance.</param>
	//<returns><c>true</c> if the specified <see cref="RdfV5.SPelengSliceV4" /> is equal to this instance; otherwise, <c>false</c>.</returns>
	public bool Equals(SPelengSliceV4 other)
	{
		//Если другого объекта не существует - уходим сразу
		if (other == null)
			return false;
		
		//Если ссылки указывают на одну и ту же область памяти - это так же самое
		if (ReferenceEquals(this, other))
			return true;
		
		return _instance.Equals(other._instance);
	}

	public static bool operator ==(SPelengSliceV4 left, SPelengSliceV4 right)
	{
		return Equals(left, right);
	}

	public static bool operator !=(SPelengSliceV4 left, SPelengSliceV4 right)
	{
		return !Equals(left, right);
	}

	//<summary>Валидация кода сгенерированного для типа.</summary>
	[System.ComponentModel.Localizable(false)]
	public static void ValidateGeneratedTypeWithUddb(iType type)
	{
		if (type.Name != "sPelengSliceV4")
		{
			throw new Exception($"UDDB type name not equal with generated. UDDB({type.Name})!=C#(sPelengSliceV4)");
		}
		var structType = (iStructType)type;
		var urbElements = new System.Collections.Generic.HashSet<string>(structType.Items.Select(d => d.Name));
		// "peleng" here is the integer bearing of one entry and has nothing to do with the list of
		// the same name in SPelengAdvV4.
		var generatedElements = new System.Collections.Generic.HashSet<string>(new [] {"age","freq","peleng","channelNumber","inputLevel"});
		if (!urbElements.SetEquals(generatedElements))
		{
			throw new Exception($"UDDB struct type 'RDF734v4.RDF734v4.sPelengSliceV4' not equal C# generated type SPelengSliceV4 by elements name. UDDB({ string.Join(",", urbElements)})!=C#({ string.Join(",", generatedElements)}) ");
		}
		if (structType.getItem("age").Type.MetaType != eMetaType.Integer)
		{
			throw new Exception($"UDDB element 'age' of struct 'RDF734v4.RDF734v4.sPelengSliceV4' has wrong metatype. Want 'Integer' , get '{structType.getItem("age").Type.MetaType}' ");
		}
		// The width names u16, u32 and u8 are checked, yet every property below reads and writes
		// Int64, so the Int64 type does not bound a value on write.
		if (structType.getItem("age").Type.Name != "u16")
		{
			throw new Exception($"UDDB element 'age' of struct 'RDF734v4.RDF734v4.sPelengSliceV4' has wrong type name. Want 'u16' , get '{structType.getItem("age").Type.Name}' ");
		}
		if (structType.getItem("freq").Type.MetaType != eMetaType.Integer)
		{
			throw new Exception($"UDDB element 'freq' of struct 'RDF734v4.RDF734v4.sPelengSliceV4' has wrong metatype. Want 'Integer' , get '{structType.getItem("freq").Type.MetaType}' ");
		}
		if (structType.getItem("freq").Type.Name != "u32")
		{
			throw new Exception($"UDDB element 'freq' of struct 'RDF734v4.RDF734v4.sPelengSliceV4' has wrong type name. Want 'u32' , get '{structType.getItem("freq").Type.Name}' ");
		}
		if (structType.getItem("peleng").Type.MetaType != eMetaType.Integer)
		{
			throw new Exception($"UDDB element 'peleng' of struct 'RDF734v4.RDF734v4.sPelengSliceV4' has wrong metatype. Want 'Integer' , get '{structType.getItem("peleng").Type.MetaType}' ");
		}
		if (structType.getItem("peleng").Type.Name != "u16")
		{
			throw new Exception($"UDDB element 'peleng' of struct 'RDF734v4.RDF734v4.sPelengSliceV4' has wrong type name. Want 'u16' , get '{structType.getItem("peleng").Type.Name}' ");
		}
		if (structType.getItem("channelNumber").Type.MetaType != eMetaType.Integer)
		{
			throw new Exception($"UDDB element 'channelNumber' of struct 'RDF734v4.RDF734v4.sPelengSliceV4' has wrong metatype. Want 'Integer' , get '{structType.getItem("channelNumber").Type.MetaType}' ");
		}
		if (structType.getItem("channelNumber").Type.Name != "u8")
		{
			throw new Exception($"UDDB element 'channelNumber' of struct 'RDF734v4.RDF734v4.sPelengSliceV4' has wrong type name. Want 'u8' , get '{structType.getItem("channelNumber").Type.Name}' ");
		}
		if (structType.getItem("inputLevel").Type.MetaType != eMetaType.Integer)
		{
			throw new Exception($"UDDB element 'inputLevel' of struct 'RDF734v4.RDF734v4.sPelengSliceV4' has wrong metatype. Want 'Integer' , get '{structType.getItem("inputLevel").Type.MetaType}' ");
		}
		// inputLevel must be the named integer type tDecibel, not a plain width name.
		if (structType.getItem("inputLevel").Type.Name != "tDecibel")
		{
			throw new Exception($"UDDB element 'inputLevel' of struct 'RDF734v4.RDF734v4.sPelengSliceV4' has wrong type name. Want 'tDecibel' , get '{structType.getItem("inputLevel").Type.Name}' ");
		}
	}

	[System.ComponentModel.Localizable(false)]
	public Int64 Age { get { return AgeInstance.IntegerValue; } set { AgeInstance.IntegerValue = value;} }
	public IntegerInstance AgeInstance { get { return (IntegerInstance)_instance.getItem("age"); } }
	public IntegerType AgeClass { get { return (IntegerType)AgeInstance.Class; } }
	[System.ComponentModel.Localizable(false)]
	public Int64 Freq { get { return FreqInstance.IntegerValue; } set { FreqInstance.IntegerValue = value;} }
	public IntegerInstance FreqInstance { get { return (IntegerInstance)_instance.getItem("freq"); } }
	public IntegerType FreqClass { get { return (IntegerType)FreqInstance.Class; } }
	[System.ComponentModel.Localizable(false)]
	public Int64 Peleng { get { return PelengInstance.IntegerValue; } set { PelengInstance.IntegerValue = value;} }
	public IntegerInstance PelengInstance { get { return (IntegerInstance)_instance.getItem("peleng"); } }
	public IntegerType PelengClass { get { return (IntegerType)PelengInstance.Class; } }
	[System.ComponentModel.Localizable(false)]
	public Int64 ChannelNumber { get { return ChannelNumberInstance.IntegerValue; } set { ChannelNumberInstance.IntegerValue = value;} }
	public IntegerInstance ChannelNumberInstance { get { return (IntegerInstance)_instance.getItem("channelNumber"); } }
	public IntegerType ChannelNumberClass { get { return (IntegerType)ChannelNumberInstance.Class; } }
	[System.ComponentModel.Localizable(false)]
	public Int64 InputLevel { get { return InputLevelInstance.IntegerValue; } set { InputLevelInstance.IntegerValue = value;} }
	public IntegerInstance InputLevelInstance { get { return (IntegerInstance)_instance.getItem("inputLevel"); } }
	public IntegerType InputLevelClass { get { return (IntegerType)InputLevelInstance.Class; } }
}

	
/// <summary>
/// Converts alarm states between the C# enum and the names held in the data, and checks that both
/// carry the same names.
/// </summary>
public static class EAlarmStateHelper
{
	//<summary>
	//Валидация кода сгенерированного для типа.
	//</summary>
	[System.ComponentModel.Localizable(false)]
	public static void ValidateGeneratedTypeWithUddb(iType type)
	{
		if (type.Name != "eAlarmState")
		{
			throw new Exception($"UDDB type name not equal with generated. UDDB({type.Name})!=C#(eAlarmState)");
		}
		// Only the set of item names is compared; their numeric values and order are not checked,
		// since DeserializeFrom and SerializeTo work by name.
		var enumItems = new System.Collections.Generic.HashSet<string>(((EnumType)type).Elements.Select(d => d.Name));
		var generatedItems = new System.Collections.Generic.HashSet<string>(new [] { "easNorm", "easWarning", "easAlarm"});
		if (!enumItems.SetEquals(generatedItems))
		{
			throw new Exception($"UDDB enum type 'RDF734v4.RDF734v4.eAlarmState' not equal C# generated type EAlarmStateEnum. UDDB({ string.Join(",", enumItems)})!=C#({ string.Join(",", generatedItems)}) ");
		}
	}

	//<summary>
	//Читать enum UDDB.
	//</summary>
	[System.ComponentModel.Localizable(false)]
	public static EAlarmStateEnum DeserializeFrom(this Instance value)
	{
		// Matching is by item name, not by number, so these strings must equal the names that
		// ValidateGeneratedTypeWithUddb checks; a name the data type gains later reaches the
		// default branch and throws.
		switch (((EnumInstance)value).EnumName)
		{
			case "easNorm": return EAlarmStateEnum.EasNorm;
			case "easWarning": return EAlarmStateEnum.EasWarning;
			case "easAlarm": return EAlarmStateEnum.EasAlarm;
			// The exception lists the C# enum names such as EasNorm, which differ from the data
			// names such as easNorm only in their first letter.
			default: throw new ArgumentOutOfRangeException(nameof(EAlarmStateEnum), ((EnumInstance)value).EnumName, $"Enum item with value '{((EnumInstance)value).EnumName}' not exist in UDDB type 'RDF734v4.RDF734v4.eAlarmState.'. Avalable values: {string.Join(",", Enum.GetNames(typeof (EAlarmStateEnum)))}");
		}
	}

	//<summary>
	//Записать enum UDDB.
	//</summary>
	[System.ComponentModel.Localizable(false)]
	public static void SerializeTo(this EnumInstance src, EAlarmStateEnum value)
	{
		// Each member maps back to exactly the name DeserializeFrom accepts, so a value written
		// here always reads back as the same member.
		switch (value)
		{
			case EAlarmStateEnum.EasNorm:
				src.EnumName = "easNorm";
				break;
			case EAlarmStateEnum.EasWarning:
				src.EnumName = "easWarning";
				break;
			case EAlarmStateEnum.EasAlarm:
				src.EnumName = "easAlarm";
				break;
			// Reached only for a value outside the three members, for example a number cast to
			// EAlarmStateEnum; the instance is left as it was.
			default: throw new ArgumentOutOfRangeException(nameof(EAlarmStateEnum));
		}
	}
}
}

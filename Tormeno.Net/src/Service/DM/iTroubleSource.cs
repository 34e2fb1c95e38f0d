/*
 * Defines the trouble kinds, a source that raises one kind of trouble for a node, a generic value
 * holder, and a node contract. The nodes form a tree, and each one carries names, a rating and a
 * trouble list.
 */
using System;
using System.Collections.Generic;

namespace Tormeno.Net.Service.DM
{
	/// <summary>
	/// Templates holding {Value} take a variable fragment. ComplexRCFail and GroupRatingNotOk are
	/// marked Obsolete and carry no template, so the compiler warns wherever they are used.
	/// </summary>
	public enum eTroubleID
	{
		[Localization("", "ru")]
		None,
		[Localization("Тип объекта несоответствует указаному в конфигурации DM", "ru")]
		DeviceTypeMissmath,
		[Localization("Объект отсутствует","ru")]
		DeviceMissed,
		[Localization("Устройство управление аппаратной отсутствует", "ru")]
		MissedEnviromentController,
		[Localization("Сигнал 'Пожар'", "ru")]
		EnvSmokeSensorFail,
		[Localization("Сигнал 'Проникновение'", "ru")]
		EnvMovementSensorFail,
		[Localization("Отказ резервной сети", "ru")]
		EnvAC1Fail,
		[Localization("Отказ основной сети", "ru")]
		EnvAC2Fail,
		[Localization("Отказ З.О.", "ru")]
		EnvLightBarrierFail,
		[Localization("Температура в аппаратной {Value} нормы", "ru")]
		EnvTempSensorFail,


		[Localization("Отсутствует напряжение на входе ИП{Value}", "ru")]
		SupACFail,
		[Localization("Аккумулятор ИП{Value} разряжен", "ru")]
		SupBatteryLow,
		[Localization("Пониженное напряжение на выходе ИП{Value}", "ru")]
		SupDCLow,
		[Localization("Отсутствие питание комплекта{Value}", "ru")]
		Sup24VFail,


		[Localization("Объект в режиме {Value}", "ru")]
		ComplexNonRemoteMode,
		[Localization("Оценка объекта {Value}", "ru")]
		ComplexRatingNotOk,
		[Localization("{Value} связи.", "ru")]
		ComplexLinkNotOk,
		[Obsolete]
		ComplexRCFail,
		[Obsolete]
		GroupRatingNotOk,

		[Localization("Нештатная активность в группе.", "ru")]
		UnexpectedActivityInGroup,
	}
	/// <summary>
	/// Each source ties one trouble kind to one node; set changes activity and rating together,
	/// with an optional value word.
	/// </summary>
	public interface iTroubleSource
	{
		iNode Node { get;}
		eTroubleID Trouble { get;}
		bool Active { get; set; }
		DMRating DMRating { get; set; }
		void set(bool active, DMRating dmr, eTroubleValueDict opt = eTroubleValueDict.None);
	}
	public interface iControlledValue<T>
	{
		T Value { get; set; }
	}
	/// <summary>
	/// Parent and Items link nodes into a tree that addItem extends, and each node holds its own
	/// rating and trouble list.
	/// </summary>
	public interface iNode
	{
		string Name { get;}
		string Title { get;}
		string Text { get;}
		eNodeType Type { get;}
		string getValue();
		DMRating DMRating { get;}
		iTroubleList Troubles { get;}

		object Tag { get; set; }

		string FullName { get;}
		iNode Parent { get;}
		IEnumerable<iNode> Items { get; }
		void addItem(iNode node);
		void bubbling(Message msg);
		void reset2Unknown();
	}
}

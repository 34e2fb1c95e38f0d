/*
 * Defines the value words shown inside trouble texts, and a list contract that adds or removes a
 * trouble for each source along with its rating.
 */
using System.Collections.Generic;

namespace Tormeno.Net.Service.DM
{
	/// <summary>
	/// Its texts are short fragments, such as digits, comparison words, rating and mode names, and
	/// supply labels, that read as fillers for the {Value} slots in the eTroubleID templates.
	/// </summary>
	public enum eTroubleValueDict
	{
		[Localization("", "ru")]
		None,
		[Localization("1", "ru")]
		One,
		[Localization("2", "ru")]
		Two,

		[Localization("ниже", "ru")]
		Less,
		[Localization("выше", "ru")]
		Greate,

		[Localization("Ухудшение", "ru")]
		Warn,
		[Localization("Отказ", "ru")]
		Fail,
		[Localization("Авария", "ru")]
		Alarm,
		[Localization("Неизвестно", "ru")]
		Unknown,
		[Localization("'МУ'", "ru")]
		LC,
		[Localization("'Отладка'", "ru")]
		Debug,
		[Localization("'Сервис'", "ru")]
		Service,
		/// <summary>
		/// Which of the two supplies a supply trouble is about.
		/// </summary>
		[Localization("ИП1", "ru")]
		Supply1State,
		[Localization("ИП2", "ru")]
		Supply2State
	}
	public interface iTroubleList
	{
		IEnumerable<Trouble> Troubles { get; }
		int TroublesCount { get; }

		/// <summary>
		/// opt defaults to None, so callers that need no value word can leave it out.
		/// </summary>
		void add(iTroubleSource src, DMRating rating, eTroubleValueDict opt = eTroubleValueDict.None);
		void remove(iTroubleSource src);
	}
}

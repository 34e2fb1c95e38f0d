using System;

namespace Tormeno.Net.Service.DM
{
	/// <summary>
	/// Атрибут для локализации текста сообщения о неисправности, выводимого оператору
	/// </summary>
	public class LocalizationAttribute : System.Attribute
	{
		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="text">Текст</param>
		/// <param name="lang">Язык, на котором написан текст</param>
		public LocalizationAttribute(string text, string lang = "ru")
		{
			Text = text;
			Lang = lang;
		}
		/// <summary>
		/// Текст
		/// </summary>
		public string Text { get; set; }
		/// <summary>
		/// Язык локализации
		/// </summary>
		public string Lang { get; set; }
	}

	public static class TroubleLocalizationStuff
	{
		/// <summary>
		/// RemoteControl, the normal mode, has no trouble value and maps to None.
		/// </summary>
		public static eTroubleValueDict asLocalizableValue(this Mode mode)
		{
			if (mode.Value == Mode.eMode.Debug) return eTroubleValueDict.Debug;
			if (mode.Value == Mode.eMode.Service) return eTroubleValueDict.Service;
			if (mode.Value == Mode.eMode.LocalControl) return eTroubleValueDict.LC;
			return eTroubleValueDict.None;
		}

		/// <summary>
		/// Ok maps to None, since it is not a trouble.
		/// </summary>
		public static eTroubleValueDict asLocalizableValue(this Rating mode)
		{
			if (mode.Value == Rating.eRating.Alarm) return eTroubleValueDict.Alarm;
			if (mode.Value == Rating.eRating.Fail) return eTroubleValueDict.Fail;
			if (mode.Value == Rating.eRating.Warn) return eTroubleValueDict.Warn;
			if (mode.Value == Rating.eRating.Unknown) return eTroubleValueDict.Unknown;
			return eTroubleValueDict.None;
		}

		/// <summary>
		/// Online maps to None. Degradation and Offline follow LinkStateHandler's Warn and Alarm.
		/// </summary>
		public static eTroubleValueDict asLocalizableValue(this LinkState mode)
		{
			if (mode.Value == LinkState.eLinkState.Degradation) return eTroubleValueDict.Warn;
			if (mode.Value == LinkState.eLinkState.Offline) return eTroubleValueDict.Alarm;
			return eTroubleValueDict.None;
		}
	}
}

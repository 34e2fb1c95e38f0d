/*
 * Defines the trace event identifiers, each tagged with a Russian message template for the "ru"
 * culture. The entries fall into groups: user commands and their outcomes, link state changes,
 * rating changes, troubles rising and leaving, and complex on/off and mode switches.
 */
using Tormeno.Net.Gears;
using Tormeno.Net.Libs;
using Tormeno.Net.Service.Infra;

namespace Tormeno.Net.Service.DM
{
	/// <summary>
	/// Templates holding {Tag}, {Rank} or {Trouble} carry a named placeholder, and the rest are
	/// fixed text. Member order sets each implicit integer value, starting with None at zero, so
	/// inserting a member shifts every later value.
	/// </summary>
	public enum eTraceID
	{
		[Localization("", "ru")]
		None,
		[Localization("Команда включения первого комплекта {Tag}", "ru")]
		UserCommandOn1,
		[Localization("Команда включения второго комплекта {Tag}", "ru")]
		UserCommandOn2,
		[Localization("Команда выключения {Tag}", "ru")]
		UserCommandOff,
		[Localization("Команда переключения в режим ДУ {Tag}", "ru")]
		UserCommandChangeMode_RC,
		[Localization("Команда переключения в режим МУ {Tag}", "ru")]
		UserCommandChangeMode_LC,
		[Localization("Команда переключения в сервисный режим {Tag}", "ru")]
		UserCommandChangeMode_Service,
		[Localization("Команда переключения в технологический режим {Tag}", "ru")]
		UserCommandChangeMode_Debug,
		/// <summary>
		/// The command outcomes follow the commands: an acknowledgment first, then failures split
		/// by network error, denied access and a rejecting reply.
		/// </summary>
		[Localization("Подтверждение команды {Tag}", "ru")]
		UserCommandAcknowledgment,
		[Localization("Отказ, ошибка связи {Tag}", "ru")]
		UserCommandFail_NetError,
		[Localization("Отказ, доступ запрещен {Tag}", "ru")]
		UserCommandFail_AccessDenied,
		[Localization("Объект отклонил команду {Tag}", "ru")]
		UserCommandFail_FalseReply,
		[Localization("Установлена связь с объектом", "ru")]
		LinkDeviceOnline,
		[Localization("Потеряна связь с объектом", "ru")]
		LinkDeviceOffline,
		[Localization("Ухудшение связи с объектом", "ru")]
		LinkDeviceDegradation,
		[Localization("Работа с объектом невозможна из за несовпадения фактического типа объекта и типа указанного в настройках", "ru")]
		DeviceTypeMissmath,
		[Localization("Изменение оценки объекта: {Rank}", "ru")]
		ComplexRatingChanged,
		[Localization("Изменение оценки первого комплекта: {Rank}", "ru")]
		ComplexKit1RatingChanged,
		[Localization("Изменение оценки второго комплекта: {Rank}", "ru")]
		ComplexKit2RatingChanged,
		[Localization("Изменение оценки группы: {Rank}", "ru")]
		GroupRatingChanged,
		[Localization("Возникновение проблемы: {Trouble}", "ru")]
		TroubleRise,
		[Localization("Исчезновение проблемы: {Trouble}", "ru")]
		TroubleLeave,
		[Localization("Включение первого комплекта", "ru")]
		ComplexOn1,
		[Localization("Включение второго комплекта", "ru")]
		ComplexOn2,
		[Localization("Включение объекта", "ru")]
		ComplexOn,
		[Localization("Выключение объекта", "ru")]
		ComplexOff,
		[Localization("Переключение в режим МУ", "ru")]
		ComplexModeLC,
		[Localization("Переключение в режим ДУ", "ru")]
		ComplexModeRC,
		[Localization("Переключение в сервисный режим", "ru")]
		ComplexModeService,
		[Localization("Переключение в технологический режим", "ru")]
		ComplexModeDebug,
		/// <summary>
		/// Carries the same template as ComplexKit1RatingChanged, so the two render alike;
		/// ComplexKit2 likewise matches ComplexKit2RatingChanged.
		/// </summary>
		[Localization("Изменение оценки первого комплекта: {Rank}", "ru")]
		ComplexKit1,
		[Localization("Изменение оценки второго комплекта: {Rank}", "ru")]
		ComplexKit2,
	}
}

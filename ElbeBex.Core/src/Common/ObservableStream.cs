using System;

namespace ElbeBex.Core.Common
{
    /// <summary>
    /// Описывает состояние значения потока относительно его границ
    /// </summary>
    public enum RttStreamOverflowState
    {
        /// <summary>
        /// Ordered from below the limits to above them; Unknown is the state before any value has
        /// been judged.
        /// </summary>
        Unknown,
        MinError,
        MinWarning,
        /// <summary>
        /// Warning states lie between Normal and the matching Error state.
        /// </summary>
        Normal,
        MaxWarning,
        MaxError
    }

    /// <summary>
    /// Интерфейс потока данных с видеопроцессора
    /// </summary>
    public interface IRttStream : IDisposable
    {
        /// <summary>
        /// Строка формата отображения плавающей точки для значения
        /// </summary>
        string ValueFormatString { get; }
        /// <summary>
        /// Строка формат отображения плавающей точки для границы
        /// </summary>
        string LimitFormatString { get; }
        /// <summary>
        /// Уникальный иденитфикатор потока
        /// </summary>
        string ID { get; }
        /// <summary>
        /// Заголовоу потока
        /// </summary>
        string Title { get; }
        /// <summary>
        /// Описание потока
        /// </summary>
        string Description { get; }
        /// <summary>
        /// Абсолютный максимум
        /// </summary>
        double AbsoluteMax { get; }
        /// <summary>
        /// Абсолютный минимум
        /// </summary>
        double AbsoluteMin { get; }
        /// <summary>
        /// Процент выхода за границы
        /// </summary>
        double OverflowPercent { get; set; }
        /// <summary>
        /// Содержит последнее значение границ
        /// </summary>
        RttLimits LastLimits { get; }
        /// <summary>
        /// Содержит последнее значение
        /// </summary>
        double LastValue { get; }
        /// <summary>
        /// Содержит последнее состояние
        /// </summary>
        RttStreamOverflowState LastState { get; }
        /// <summary>
        /// Поток границ
        /// </summary>
        IObservable<RttLimits> LimitsStream { get; }
        /// <summary>
        /// Поток значений
        /// </summary>
        IObservable<double> ValueStraem { get; }
        /// <summary>
        /// Поток состояния
        /// </summary>
        IObservable<RttStreamOverflowState> StateStream { get; }
    }
}

using System;

namespace Tormeno.Net.Service.DM
{
  /// <summary>
  /// Сообщение от ДМ.
  /// </summary>
  public class Message
  {
    /// <summary>
    /// Типи сообщений.
    /// </summary>
    public enum eType
    {
      /// <summary>
      /// Изменения значения.
      /// </summary>
      Value,
      /// <summary>
      /// Трасса.
      /// </summary>
      Trace,
      /// <summary>
      /// Smart rating.
      /// </summary>
      DmRating,
      /// <summary>
      /// Имзенения в аварийном сообщении.
      /// </summary>
      Trouble
    }

    /// <summary>
    /// Инициализирует новый экземпляр класса Message.
    /// </summary>
    /// <param name="type">Тип сообщения.</param>
    /// <param name="node">Устройство-генератор сообщения.</param>
    /// <param name="rating">Rank от ДМ от отправителя.</param>
    public Message(eType type, iNode node, DMRating rating)
    {
      // The timestamp is local time at construction, not the time of the event at the device.
      Type = type;
      Sender = node;
      Rating = rating;
      Timestamp = DateTime.Now;
    }

    /// <summary>
    /// Тип сообщения.
    /// </summary>
    public eType Type { get; private set; }
    /// <summary>
    /// Rank от ДМ от отправителя.
    /// </summary>
    public DMRating Rating { get; set; }
    /// <summary>
    /// Генератор сообщения.
    /// </summary>
    public iNode Sender { get; private set; }
    /// <summary>
    /// Момент события.
    /// </summary>
    public DateTime Timestamp { get; private set; }
  }
}

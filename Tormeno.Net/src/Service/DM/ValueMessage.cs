using Tormeno.Net.Driver.RCU;

namespace Tormeno.Net.Service.DM
{
  /// <summary>
  /// Сообщение-событие. 
  /// </summary>
  public class ValueMessage : Message
  {
    /// <summary>
    /// Конструктор. 
    /// </summary>
    /// <param name="node">Устройство - отправитель.</param>
    /// <param name="v">Значение.</param>
    public ValueMessage(iNode node, string v) : base(eType.Value, node, DMRating.Unknown)
    {
      // A value change carries no rating of its own, so it always reports Unknown.
      Value = v;
    }

    /// <summary>
    /// Значение.
    /// </summary>
    public string Value { get; set; }

    /// <summary>
    /// Описание сообщения.
    /// </summary>
    /// <returns>Описание сообщения.</returns>
    public override string ToString()
    {
      return "Value: " + Sender.FullName + " - " + Value;
    }
  }
}

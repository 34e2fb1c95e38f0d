using Tormeno.Net.Driver.RCU;

namespace Tormeno.Net.Service.DM
{
  /// <summary>
  /// Сообщение-событие. 
  /// </summary>
  public class DMRatingMessage : Message
  {
    /// <summary>
    /// Конструктор. 
    /// </summary>
    /// <param name="node">Устройство - отправитель.</param>
    /// <param name="rank">Rank.</param>
    public DMRatingMessage(iNode node, DMRating rank) : base(eType.DmRating, node, rank)
    {
    }

    /// <summary>
    /// Описание сообщения.
    /// </summary>
    /// <returns>Описание сообщения.</returns>
    public override string ToString()
    {
      // Sender is expected to be non-null; a null sender throws here.
      return string.Format("Rating: {0} - {1}", Sender.FullName, Rating.ToString());
    }
  }
}

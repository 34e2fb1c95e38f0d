/*
 * Wraps a trouble together with whether it was added, removed or changed, and sends it as a
 * trouble message from the trouble's node with the trouble's rating.
 */
namespace Tormeno.Net.Service.DM
{
	public class TroubleMessage: Message
	{
		public TroubleMessage(Trouble t, eActionType action): base(Message.eType.Trouble, t.Node, t.DMRating)
		{
			this.Trouble = t;
			this.ActionType = action;
		}

		public enum eActionType {Added, Removed, Changed }

		public eActionType ActionType {get; private set;}
		public Trouble Trouble { get; private set; }
		public override string ToString()
		{
			return "Trouble event: " + this.ActionType.ToString() + " - " + this.Trouble.ToString();
		}
	}
}

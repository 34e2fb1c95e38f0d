/*
 * Builds trace messages for the tree by turning troubles, user commands, mode changes and command
 * results into an eTraceID with a rating, and formats them as text. The factory methods for a
 * rising or leaving trouble copy the trouble's node and rating into the message and keep the
 * trouble for ToString. A value with no case in a constructor's switch leaves TraceID at its
 * default.
 */
namespace Tormeno.Net.Service.DM
{
	public class TraceMessage: Message
	{
		public static TraceMessage makeTroubleRise(Trouble t)
		{
			return new TraceMessage(eTraceID.TroubleRise, t.Node, t.DMRating) { Trouble = t };
		}

		public static TraceMessage makeTroubleLeave(Trouble t)
		{
			return new TraceMessage(eTraceID.TroubleLeave, t.Node, t.DMRating) { Trouble = t };
		}

		public TraceMessage(eTraceID id, iNode node, DMRating rank, string text = null): base(Message.eType.Trace, node, rank)
		{
			this.TraceID = id;
			this.Text = text;
		}

		/// <summary>
		/// Keeps the original Rating in Rank alongside its DMRating conversion.
		/// </summary>
		public TraceMessage(eTraceID id, iNode node, Rating rank): base(Message.eType.Trace, node, rank.asDMRank())
		{
			this.TraceID = id;
			this.Rank = rank;
		}

		public TraceMessage(Driver.RCU.eCommand cmd, iNode node, DMRating rank) : base(Message.eType.Trace, node, rank)
		{
			switch(cmd)
			{
				case Driver.RCU.eCommand.Off: this.TraceID = eTraceID.UserCommandOff; break;
				case Driver.RCU.eCommand.On1: this.TraceID = eTraceID.UserCommandOn1; break;
				case Driver.RCU.eCommand.On2: this.TraceID = eTraceID.UserCommandOn2; break;
			}
		}

		public TraceMessage(Driver.RCU.ComplexStatus.eMode mode, iNode node, DMRating rank) : base(Message.eType.Trace, node, rank)
		{
			switch (mode)
			{
				case Driver.RCU.ComplexStatus.eMode.Debug: this.TraceID = eTraceID.UserCommandChangeMode_Debug; break;
				case Driver.RCU.ComplexStatus.eMode.Service: this.TraceID = eTraceID.UserCommandChangeMode_Service; break;
				case Driver.RCU.ComplexStatus.eMode.LocalControl: this.TraceID = eTraceID.UserCommandChangeMode_LC; break;
				case Driver.RCU.ComplexStatus.eMode.RemoteControl: this.TraceID = eTraceID.UserCommandChangeMode_RC; break;
			}
		}

		/// <summary>
		/// Every mode starts with Warn; only RemoteControl lowers the rating to Norm.
		/// </summary>
		public TraceMessage(Mode mode, iNode node) : base(Message.eType.Trace, node, DMRating.Warn)
		{
			switch (mode.Value)
			{
				case Mode.eMode.Debug: this.TraceID = eTraceID.ComplexModeDebug; break;
				case Mode.eMode.Service: this.TraceID = eTraceID.ComplexModeService; break;
				case Mode.eMode.LocalControl: this.TraceID = eTraceID.ComplexModeLC; break;
				case Mode.eMode.RemoteControl: this.TraceID = eTraceID.ComplexModeRC; this.Rating = DMRating.Norm;  break;
			}
		}

		/// <summary>
		/// Failure codes keep the Warn rating. Only an Ok result becomes an acknowledgment rated
		/// Norm.
		/// </summary>
		public TraceMessage(Driver.RCU.eCompleteResultCode mode, iNode node) : base(Message.eType.Trace, node, DMRating.Warn)
		{
			switch (mode)
			{
				case Driver.RCU.eCompleteResultCode.NetError: this.TraceID = eTraceID.UserCommandFail_NetError; break;
				case Driver.RCU.eCompleteResultCode.FalseReply: this.TraceID = eTraceID.UserCommandFail_FalseReply; break;
				case Driver.RCU.eCompleteResultCode.AccessDenied: this.TraceID = eTraceID.UserCommandFail_AccessDenied; break;
				case Driver.RCU.eCompleteResultCode.Ok: this.TraceID = eTraceID.UserCommandAcknowledgment; this.Rating = DMRating.Norm;  break;
			}
		}

		public eTraceID TraceID { get; private set; }
		public Trouble Trouble { get; set; }
		public string Text { get; set; }
		public Rating Rank { get; set; }
		public object Tag { get; set; }

		public override string ToString()
		{
			// Trouble traces print the trouble itself, so Trouble must be set, as the factory
			// methods do. Other traces print the sender, the ID and Text, with Text appended
			// directly after the ID.
			if (this.TraceID == eTraceID.TroubleLeave || this.TraceID == eTraceID.TroubleRise)
				return "Trace: " + this.TraceID.ToString() + " - " + this.Trouble.ToString();

			return "Trace: " + this.Sender.FullName + " - "+ this.TraceID.ToString() + (this.Text == null ? "" : this.Text);
		}
	}
}

/*
 * Counts accept and reject votes, where a single reject decides the outcome.
 */
namespace Tormeno.Net.Gears {
    public class StrictVote : iVote {
        int accept_count;
        int reject_count;

        public StrictVote() {
        }

        public void Accept() {
            ++this.accept_count;
        }

        public void Reject() {
            ++this.reject_count;
        }

		/// <summary>
		/// With no votes, both Accepted and Unknown are true.
		/// </summary>
		public bool Accepted { get { return this.reject_count == 0; } }
        public bool Rejected { get { return this.reject_count != 0; } }
        public bool Unknown { get { return this.accept_count == 0 && this.reject_count == 0; } }
		public int VoteCount { get { return this.accept_count + this.reject_count; } }
        public int RejectCount { get { return this.reject_count; } }
        public int AcceptCount { get { return this.accept_count; } }

        public float Ratio {
            get {
                // Share of accepts among all votes, or 1 when there are none; 3 accepts and 1
                // reject give 0.75, while Accepted is already false.
                return (this.VoteCount == 0) ? 1f : (float)(this.accept_count) / (float)(this.VoteCount);
            }
        }

        public void clear() {
			this.accept_count = 0;
			this.reject_count = 0;
		}
    }
}

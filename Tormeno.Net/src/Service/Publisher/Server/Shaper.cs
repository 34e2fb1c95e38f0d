namespace Tormeno.Net.Service.Publisher.Server
{
	/// <summary>
	/// Rate limiter over a sliding window of slots (slot_count slots of slot_ms each): marks are
	/// counted in the current slot, and Restriction holds while the window holds Thresold marks
	/// or more.
	/// </summary>
	public class Shaper
	{
		private readonly int[] slots;
		private readonly int slot_ms;
		private int current, timer, sum;

		public Shaper(int thresold, int slot_count, int slot_ms)
		{
			Thresold = thresold;
			slots = new int[slot_count < 1 ? 1 : slot_count];
			this.slot_ms = slot_ms < 1 ? 1 : slot_ms;
		}

		public int Thresold { get; set; }

		public bool Restriction { get { return sum >= Thresold; } }

		public void mark(int n)
		{
			slots[current] += n;
			sum += n;
		}

		public void tick(int dt)
		{
			timer += dt;
			while (timer >= slot_ms)
			{
				timer -= slot_ms;
				current = (current + 1) % slots.Length;
				sum -= slots[current];
				slots[current] = 0;
			}
		}
	}
}

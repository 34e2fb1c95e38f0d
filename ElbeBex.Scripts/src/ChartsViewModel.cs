/*
 * A chart screen holding a From/To range; each setter notifies bindings only when the value
 * actually changes.
 */
using Caliburn.Micro;

namespace ElbeBex.Scripts
{
	public class ChartsViewModel:Screen
	{
		private double _from, _to;

		public ChartsViewModel()
		{
		}

		public double From
		{
			get { return _from; }
			set
			{
				if (value.Equals(_from)) return;
				_from = value;
				NotifyOfPropertyChange(() => From);
			}
		}

		public double To
		{
			get { return _to; }
			set
			{
				if (value.Equals(_to)) return;
				_to = value;
				NotifyOfPropertyChange(() => To);
			}
		}
	}
}

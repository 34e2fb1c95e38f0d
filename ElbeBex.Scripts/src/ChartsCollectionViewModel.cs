/*
 * Conducts a set of chart view models that all stay active together and exposes the X-axis bounds,
 * visible From/To window and label formatter they share. The formatter is taken once from the
 * injected collection in the constructor, and Update hands its work to a separate long-running
 * task and returns at once.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;

namespace ElbeBex.Scripts
{
	public class ChartsCollectionViewModel : Conductor<ChartsViewModel>.Collection.AllActive
	{
		private readonly IChartsCollection _coll;

		private double _from, _to;
		private Func<double, string> _formatter;
		private double _xMinValue, _xMaxValue;

		public ChartsCollectionViewModel(IChartsCollection coll)
		{
			if (coll == null) throw new ArgumentNullException(nameof(coll));

			_coll = coll;

			Formatter = _coll.XAxisFormatter;
		}

		public void Update()
		{
			Task.Factory.StartNew(UpdateAsync, TaskCreationOptions.LongRunning);
		}

		private void UpdateAsync()
		{
		}

		public double XMaxValue
		{
			get { return _xMaxValue; }
			set
			{
				// double.Equals treats NaN as equal to NaN, so setting NaN twice raises only one
				// notification.
				if (value.Equals(_xMaxValue)) return;
				_xMaxValue = value;
				NotifyOfPropertyChange(() => XMaxValue);
			}
		}

		public double XMinValue
		{
			get { return _xMinValue; }
			set
			{
				if (value.Equals(_xMinValue)) return;
				_xMinValue = value;
				NotifyOfPropertyChange(() => XMinValue);
			}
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

		public Func<double, string> Formatter
		{
			get { return _formatter; }
			set
			{
				// Delegate equality compares target and method, so reassigning the same
				// collection's method group raises no second notification.
				if (Equals(value, _formatter)) return;
				_formatter = value;
				NotifyOfPropertyChange(() => Formatter);
			}
		}
	}
}

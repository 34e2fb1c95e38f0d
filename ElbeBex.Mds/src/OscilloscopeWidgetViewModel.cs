/*
 * Shows one device's waveform in a chart. A CallbackSampler calls UpdateWaveFormData to fetch data
 * from the driver. Each sample is passed to the UI thread, where error samples are dropped and
 * values go to the chart. Dispose stops the sampler before the base cleanup.
 */
using System.Reactive.Linq;
using System.Threading.Tasks;
using System;
using CommonKit;
using ElbeBex.Mds.Drivers;
using Caliburn.Micro;

namespace ElbeBex.Mds
{
	public class OscilloscopeWidgetViewModel : WidgetViewModel, IDisposable
	{
		private DeviceInfo _deviceInfo;
		readonly TektronixDriver _driver;
		readonly ChartViewModel _chart;

		readonly CallbackSampler<DeviceWaveFormDataArgs> _waveFormSampler;

		public OscilloscopeWidgetViewModel(TektronixDriver driver, DeviceInfo deviceInfo)
		{
			_deviceInfo = deviceInfo;
			_driver = driver;
			DisplayName = deviceInfo.Vendor + ", " + deviceInfo.Model + ": " + "Chart";
			Width = 6;

			_chart = new ChartViewModel();
			ActivateItem(_chart);

			// The sampler is created with 500 ms and 5 s spans, the fetch callback and the
			// widget's Cancel token.
			_waveFormSampler = new CallbackSampler<DeviceWaveFormDataArgs>(TimeSpan.FromMilliseconds(500), TimeSpan.FromSeconds(5), UpdateWaveFormData, Cancel);
			_waveFormSampler.Subscribe(_ => Execute.OnUIThread(() => OnWaveForm(_)), Cancel);
		}

		private void OnWaveForm(Sample<DeviceWaveFormDataArgs> sample)
		{
			// An error sample skips UpdateCharts, so the chart keeps the last good waveform.
			if (sample.IsError)
				return;

			_chart.UpdateCharts(sample.Value);
		}

		private Task<DeviceWaveFormDataArgs> UpdateWaveFormData()
		{
			return _driver.GetWaveFormData();
		}

		public override void Dispose()
		{
			_waveFormSampler?.Dispose();
			base.Dispose();
		}
	}
}

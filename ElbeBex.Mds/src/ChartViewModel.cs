/*
 * Keeps one line series plus axis limits, units, labels and label step for the bound chart view.
 * Each setter raises a change notification only when the value really changes. UpdateCharts
 * refills the series and the axes from a waveform sample set. SaveDataToJpegFile runs the same
 * update on the UI thread, renders the chart and writes it as a JPEG.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using Caliburn.Micro;
using LiveCharts;
using LiveCharts.Wpf;
using ElbeBex.Mds;
using ElbeBex.Mds.Drivers;
using ElbeBex.View;

namespace ElbeBex.Mds;

public class ChartViewModel : ScreenWithEvents, ICanDisable
{
    private bool _isEnabled;
    private string[] _labels;
    private Func<double, string> _formatter;
    private long _stepX;
    private string _unitX;
    private string _unitY;
    private double _yMin;
    /// <summary>
    /// Starts at 10 so a fresh chart shows the range 0 to 10 before any data arrives.
    /// </summary>
    private double _yMax = 10d;
    public SeriesCollection Series { get; set; }

    public ChartViewModel()
    {
        // The series objects are WPF objects that the view binds to, so they are created on the UI
        // thread.
        Execute.OnUIThread(() =>
        {
            Series = new SeriesCollection
            {
                new LineSeries
                {
                    Title = "",
                    Values = new ChartValues<double>(),
                    PointGeometry = null,
                    Fill = Brushes.Transparent
                }
            };
        });
        StepX = 1;
        UnitX = "Seconds";
        UnitY = "mVolt";
        // Rounds axis values to two decimals in invariant culture, e.g. 3.14159 becomes "3.14".
        Formatter = value => Math.Round(value, 2).ToString(CultureInfo.InvariantCulture);
    }

    public double YMin
    {
        get => _yMin;
        set
        {
            if (value.Equals(_yMin)) return;
            _yMin = value;
            NotifyOfPropertyChange(() => YMin);
        }
    }

    public double YMax
    {
        get => _yMax;
        set
        {
            if (value.Equals(_yMax)) return;
            _yMax = value;
            NotifyOfPropertyChange(() => YMax);
        }
    }

    public string UnitX
    {
        get => _unitX;
        set
        {
            if (value == _unitX) return;
            _unitX = value;
            NotifyOfPropertyChange(() => UnitX);
        }
    }

    public string UnitY
    {
        get => _unitY;
        set
        {
            if (value == _unitY) return;
            _unitY = value;
            NotifyOfPropertyChange(() => UnitY);
        }
    }

    public string[] Labels
    {
        get => _labels;
        set
        {
            // Arrays compare by reference, so assigning any new array raises the notification even
            // if its contents are equal.
            if (Equals(value, _labels)) return;
            _labels = value;
            NotifyOfPropertyChange(() => Labels);
        }
    }

    public long StepX
    {
        get => _stepX;
        set
        {
            if (value == _stepX) return;
            _stepX = value;
            NotifyOfPropertyChange(() => StepX);
        }
    }

    public Func<double, string> Formatter
    {
        get => _formatter;
        set
        {
            if (Equals(value, _formatter)) return;
            _formatter = value;
            NotifyOfPropertyChange(() => Formatter);
        }
    }

    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            if (value == _isEnabled) return;
            _isEnabled = value;
            NotifyOfPropertyChange(() => IsEnabled);
        }
    }

    /// <summary>
    /// The image is encoded in memory and the file is created, or overwritten, only after
    /// rendering succeeds; if rendering fails, no file is written.
    /// </summary>
    public Task SaveDataToJpegFile(DeviceWaveFormDataArgs arg, string fileName) => Execute.OnUIThreadAsync(() =>
    {
        using (var fs = new MemoryStream())
        {
            var encoder = new JpegBitmapEncoder
            {
                FlipHorizontal = false,
                FlipVertical = false,
                QualityLevel = 100,
                Rotation = Rotation.Rotate0
            };

            SaveDataToFile(arg, encoder, fs);
            File.WriteAllBytes(fileName, fs.ToArray());
        }
    });

    /// <summary>
    /// Fills the chart, renders it and encodes one frame into the stream; it must run on the UI
    /// thread.
    /// </summary>
    private void SaveDataToFile(DeviceWaveFormDataArgs args, BitmapEncoder encoder, Stream stream)
    {
        UpdateCharts(args);

        var view = GetView() as ChartView;
        // With no attached view, an off-screen ChartView with a new chart is rendered instead.
        if (view == null) view = new ChartView { Chart = new CartesianChart() };

        view.Chart.Update(true, true); //force chart redraw
            // The layout pass makes ActualWidth and ActualHeight current before RenderControl
            // reads them.
            view.UpdateLayout();

        var image = RenderControl(view.Chart);
        encoder.Frames.Add(BitmapFrame.Create(image));
        encoder.Save(stream);
    }

    /// <summary>
    /// Does the same work as SaveDataToFile but returns the bitmap; source is set inside the
    /// UI-thread callback and read only after the await.
    /// </summary>
    private async Task<BitmapSource> GetDataPicture(DeviceWaveFormDataArgs args)
    {
        BitmapSource source = null;
        await Execute.OnUIThreadAsync(() =>
        {
            UpdateCharts(args);

            var view = GetView() as ChartView;
            if (view == null) view = new ChartView { Chart = new CartesianChart() };
            view.Chart.Update(true, true); //force chart redraw
                view.UpdateLayout();

            source = RenderControl(view.Chart);
        });
        return source;
    }

    public void UpdateCharts(DeviceWaveFormDataArgs args)
    {
        foreach (var b in Series) b.Values.Clear();

        // Only every 250th sample gets an x label; the rest get null, so the axis stays readable.
        StepX = 250;
        // X values are scaled by 1000 to match the "m" unit prefix. For example, XStart 0.002 and
        // XIncr 0.00001 give an offset of 2 and a step of 0.01, so sample 250 is labelled "4.5".
        var offsetX = args.XStart * 1000;
        var incrX = 1000 * args.XIncr;

        // Below one unit per division, values are shown in milli-units. For example, YCenter 0
        // with VertScale 0.5 gives a divider of 1000, so YMin is -2000 and YMax is 2000, which is
        // the centre plus or minus four divisions.
        var divider = args.VertScale < 1 ? 1000 : 1;
        YMin = (args.YCenter - 4 * args.VertScale) * divider;
        YMax = (args.YCenter + 4 * args.VertScale) * divider;
        UnitX = "m" + args.XUnit;
        UnitY = divider == 1 ? args.YUnit : $"m{args.YUnit}";

        var labels = new List<string>();
        for (var i = 0; i < args.WaveFormData.Length; i++)
        {
            var value = args.WaveFormData[i] * divider;
            Series.Cast<LineSeries>().FirstOrDefault()?.Values.Add(value);

            var label = i % StepX == 0
                ? Math.Round(offsetX + incrX * i, 2).ToString(CultureInfo.InvariantCulture)
                : null;
            labels.Add(label);
        }

        // The last sample is added once more, labelled with the x position one increment past the
        // final sample, so the axis closes at the end of the record; at least one sample is needed
        // because the last element is indexed.
        Series.Cast<LineSeries>().FirstOrDefault()?.Values.Add(args.WaveFormData[args.WaveFormData.Length - 1] * divider);
        labels.Add(Math.Round(offsetX + incrX * args.WaveFormData.Length, 2).ToString(CultureInfo.InvariantCulture));
        Labels = labels.ToArray();
    }

    /// <summary>
    /// The bitmap size is the control's actual size truncated to whole pixels at 96 DPI, so one
    /// pixel equals one device-independent unit.
    /// </summary>
    private static BitmapSource RenderControl(FrameworkElement visual)
    {
        var width = (int)visual.ActualWidth;
        var height = (int)visual.ActualHeight;
        var dpi = 96d;
        var render = new RenderTargetBitmap(width, height, dpi, dpi, PixelFormats.Pbgra32);
        render.Render(visual);
        return render;
    }
}

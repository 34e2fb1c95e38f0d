/*
 * Shows an azimuth reading as text, as a pair of rotating arrows and as a trail of path lines.
 * Setting CurrentPath drives all three: the change callback refreshes the text, enqueues an
 * AzimuthPath and animates both arrows from the last angle to the new one. A Reactive timer on the
 * dispatcher ages the queued paths every 70 ms. It drops paths older than PathLifeTime and steps
 * the rest. The arrow storyboards exist only after Loaded, so angles set earlier update the text
 * and paths but not the arrows.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using NLog;

namespace ElbeBex.Rdf
{
    public partial class AzimuthDisplay : IDisposable
    {
        /// <summary>
        /// A fixed en-US culture makes the text use a period as the decimal separator, whatever the
        /// user's system culture is.
        /// </summary>
        private readonly CultureInfo _culture = CultureInfo.CreateSpecificCulture("en-US");
        private Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Changing this property is the display's only input; its callback forwards the change to
        /// AzimuthDisplayDataContextChanged.
        /// </summary>
        public static readonly DependencyProperty CurrentPathProperty = DependencyProperty.Register(
            "CurrentPath",
            typeof (AzimuthDisplayData),
            typeof (AzimuthDisplay),
            new PropertyMetadata(default(AzimuthDisplayData), CurrentPathChanged));

        private static void CurrentPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = d as AzimuthDisplay;
            if (target != null)
            {
                target.AzimuthDisplayDataContextChanged(target, e);
            }
        }

        public AzimuthDisplayData CurrentPath
        {
            get => (AzimuthDisplayData) GetValue(CurrentPathProperty);
            set => SetValue(CurrentPathProperty, value);
        }

        /// <summary>
        /// Paths older than this, 60 seconds by default, are removed by AnimationTick.
        /// </summary>
        public static readonly DependencyProperty PathLifeTimeProperty =
            DependencyProperty.Register(
                "PathLifeTime",
                typeof (TimeSpan),
                typeof (AzimuthDisplay),
                new PropertyMetadata(TimeSpan.FromSeconds(60)));

        private Storyboard _forwardStoryBoard;
        private Storyboard _reverseStoryBoard;
        private DoubleAnimation _forwardAnimation;
        private DoubleAnimation _reverseAnimation;
        
        public static Int32[] Array360;
        public static Int32[] Array5;

        static AzimuthDisplay()
        {
            // Holds 1..360 without the multiples of 5, which is 288 values.
            Array360 = Enumerable.Range(1, 360).Where(d => d%5 != 0).ToArray();
            // Range(5, 360) covers 5..364, so the filter keeps the 72 multiples of 5 from 5 to
            // 360.
            Array5 = Enumerable.Range(5, 360).Where(d => d%5 == 0).ToArray();
        }

        private const Int32 MaxPathCount = 300;

        private double _lastArrowAngle;
        private IDisposable _timer;

        public AzimuthDisplay()
        {
            InitializeComponent();
            // The queue is given 300 as its limit and is bound to the Paths list in OnLoaded.
            Path = new LimitedObservableQueue<AzimuthPath>(MaxPathCount);
            Loaded += OnLoaded;
            // The first tick comes after 100 ms, then one every 70 ms. ObserveOnDispatcher runs
            // AnimationTick on the UI thread, which the bound queue and the dependency properties
            // it touches need.
            _timer = Observable.Timer(TimeSpan.FromMilliseconds(100), TimeSpan.FromMilliseconds(70))
                .ObserveOnDispatcher()
                .Subscribe(_ => AnimationTick());
        }

        ~AzimuthDisplay()
        {
        }

        public void Dispose()
        {
            DataContextChanged -= AzimuthDisplayDataContextChanged;
            // Disposing the timer subscription ends the periodic AnimationTick calls.
            _timer?.Dispose();
        }


        private void AnimationTick()
        {
            try
            {
                DateTime now = DateTime.Now;
                // Paths are enqueued in creation order, so expired ones sit at the front. The loop
                // drops them until the first path still younger than PathLifeTime, or returns when
                // the queue is empty.
                for (;;)
                {
                    if (Path.Count == 0) return;
                    AzimuthPath peek = Path.Peek();
                    if (now - peek.CreatedDateTime < PathLifeTime) break;
                    Path.Dequeue();
                }

                // Each remaining path steps its line once per tick.
                foreach (AzimuthPath path in Path)
                {
                    path.AnimationTick();
                }
            }
            catch (Exception e)
            {
                // Errors are logged here so that one failed tick does not escape into the timer
                // callback.
                _logger.Error(e, "AnimationTick exception");
            }
        }


        /// <summary>
        /// Runs on each CurrentPath change. A null new value resets the text to dashes and adds no
        /// path and no arrow move. Any other value updates the text, adds one path and rotates the
        /// arrows.
        /// </summary>
        private void AzimuthDisplayDataContextChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            var screen = (AzimuthDisplay)sender;
            if (screen == null) return;
            var oldData = e.OldValue as AzimuthDisplayData;
            var newData = e.NewValue as AzimuthDisplayData;

            UpdateTextScreen(newData);

            AddPath(newData);

            if (newData != null)screen.PerformArrowAnimation(newData.Angle);
        }

        private LimitedObservableQueue<AzimuthPath> Path { get; set; }

        private void AddPath(AzimuthDisplayData newData)
        {
            if (newData == null) return;
            Path.Enqueue(new AzimuthPath() { Angle = newData.Angle, Color = newData.Brush});
        }

        private void UpdateTextScreen(AzimuthDisplayData newData)
        {
            if (newData == null)
            {
                AngleText.Text = "---.-°";
                BackAngleText.Text = "~---.-°";
                ChannelText.Text = "#--";
                FreqText.Text = "---.-- МГц";
            }
            else
            {
                // Example: an Angle of 45.27 shows as "45.3°".
                AngleText.Text = string.Format(_culture, "{0:F1}°", newData.Angle);
                BackAngleText.Text = string.Format(_culture, "~{0:F1}°", newData.BackAngle);
                ChannelText.Text = string.Format(_culture, "#{0:N0}", newData.ChannelNumber);
                // Frequency is divided by 1,000,000 and shown with three decimals, e.g. 145500000
                // becomes "145.500 МГц".
                FreqText.Text = string.Format(_culture, "{0:F3} МГц", newData.Frequency/1000000.0);
                // Only the channel and frequency texts take the reading's brush.
                ChannelText.Foreground = newData.Brush;
                FreqText.Foreground = newData.Brush;
            }
        }

        public TimeSpan PathLifeTime
        {
            get => (TimeSpan)GetValue(PathLifeTimeProperty);
            set => SetValue(PathLifeTimeProperty, value);
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // The binding is made here together with the storyboards, which PerformArrowAnimation
            // needs before it can move the arrows.
            Paths.ItemsSource = Path;
            _forwardStoryBoard = new Storyboard();
            _reverseStoryBoard = new Storyboard();

            // Both animations start as 0 to 0; PerformArrowAnimation sets the real From and To
            // before each Begin. Each run lasts 100 ms, speeding up over the first 30% and slowing
            // over the last 20%.
            _forwardAnimation = new DoubleAnimation
            {
                From = 0,
                To = 0,
                Duration = new Duration(TimeSpan.FromMilliseconds(100)),
                AccelerationRatio = 0.3,
                DecelerationRatio = 0.2,
            };

            _reverseAnimation = new DoubleAnimation
            {
                From = 0,
                To = 0,
                Duration = new Duration(TimeSpan.FromMilliseconds(100)),
                AccelerationRatio = 0.3,
                DecelerationRatio = 0.2,
            };


            _reverseStoryBoard.Children.Add(_reverseAnimation);
            _forwardStoryBoard.Children.Add(_forwardAnimation);
            Storyboard.SetTarget(_forwardAnimation, ForwardPelengControl);
            // This path needs the arrow's RenderTransform to be a RotateTransform, whose Angle the
            // animation drives.
            Storyboard.SetTargetProperty(_forwardAnimation, new PropertyPath("(Rectangle.RenderTransform).(RotateTransform.Angle)"));

            Storyboard.SetTarget(_reverseAnimation, ReversPelengControl);
            Storyboard.SetTargetProperty(_reverseAnimation, new PropertyPath("(Rectangle.RenderTransform).(RotateTransform.Angle)"));
        }

        private void PerformArrowAnimation(double newValue)
        {
            // Before OnLoaded the animations are null, so the move is skipped and _lastArrowAngle
            // keeps its previous value.
            if (_forwardAnimation == null || _reverseAnimation == null) return;

            CalculateAnimationAngle(_forwardAnimation, _lastArrowAngle, newValue);
            CalculateAnimationAngle(_reverseAnimation, _lastArrowAngle, newValue);
            _forwardStoryBoard.Begin();
            _reverseStoryBoard.Begin();
            // Stored after the storyboards start, so the next move begins from this angle.
            _lastArrowAngle = newValue;
        }

        /// <summary>
        /// Chooses From and To so the arrow turns the short way across 0/360. Old 350, new 10: the
        /// difference is 340 &gt; 180, so it animates 350 to 370, a 20° turn. Old 10, new 350: it
        /// animates 370 to 350. A difference of exactly 180 takes the direct route.
        /// </summary>
        private void CalculateAnimationAngle(DoubleAnimation animation, double oldValue, double newValue)
        {
            if (oldValue - newValue > 180)
            {
                animation.From = oldValue;
                animation.To = newValue + 360;
                return;
            }

            if (newValue - oldValue > 180)
            {
                animation.From = oldValue + 360;
                animation.To = newValue;
                return;
            }

            animation.From = oldValue;
            animation.To = newValue;
        }
    }
}

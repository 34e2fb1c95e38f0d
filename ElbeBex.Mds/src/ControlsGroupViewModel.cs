/*
 * Groups child screens into one panel and passes state down to them. The base class swaps the
 * view's items panel layout, forwards IsEnabled to children and exposes visibility and an icon.
 * The one-type variant forwards Update and WriteChanges unchanged to matching children. The
 * two-type variant projects the incoming value through a getter into CurrentValue, hands that
 * value to children and can write it back through a setter. Helpers parse edited text into numbers
 * and fall back to the current value.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using CommonKit;
using ElbeBex.View;
using ViewAware = Caliburn.Micro.ViewAware;

namespace ElbeBex.Mds
{
    public class ControlsGroupViewModel : ConductorAllActiveWithEvents<IScreen>, ICanDisable
    {
        private bool _isEnabled = true;
        private int? _width;
        public int? Width
        {
            get { return _width; }
            set
            {
                if (value == _width) return;
                _width = value;
                NotifyOfPropertyChange(() => Width);
            }
        }

        /// <summary>
        /// Replaces the ItemsControl panel with a vertical stack, a horizontal stack or a dock
        /// panel. It does nothing until a ControlsGroupView is attached, and an unknown type
        /// throws.
        /// </summary>
        public void UpdatePanelTemaplte(ControlGroupType panelType)
        {
            var view = GetView() as ControlsGroupView;
            if (view == null) return;
            switch (panelType)
            {
                case ControlGroupType.StackPanelVertical:
                    view.ItemsControl.ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(StackPanel)));
                    break;
                case ControlGroupType.StackPanelHorizontal:
                    var spFactory = new FrameworkElementFactory(typeof(StackPanel));
                    spFactory.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

                    view.ItemsControl.ItemsPanel = new ItemsPanelTemplate(spFactory);

                    // In horizontal layout, each child view that is a ContentControl gets a 3-unit
                    // right margin to space it from its neighbour.
                    foreach (var ctrols in view.ItemsControl.ItemsSource)
                    {
                        var controlView = (ctrols as ViewAware)?.GetView();
                        if (controlView != null)
                        {
                            (controlView as ContentControl)?.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 3, 0));
                        }
                    }
                    break;
                case ControlGroupType.Dock:
                    view.ItemsControl.ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(DockPanel)));
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(panelType), panelType, null);
            }
        }

        public ControlsGroupViewModel()
        {
           
        }

        public IconViewModel Icon { get; } = new IconViewModel();

        #region IsEnabled

        /// <summary>
        /// Setting this pushes the same value to every current child that implements ICanDisable;
        /// children added later are not touched here.
        /// </summary>
        public virtual bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled == value) return;
                _isEnabled = value;
                foreach (var f in Items.Select(a => a as ICanDisable).IgnoreNulls())
                {
                    f.IsEnabled = value;
                }
            }
        }

        #endregion

        #region IsVisible

        private bool _isVisible = true;

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (value == _isVisible) return;
                _isVisible = value;
                NotifyOfPropertyChange(() => IsVisible);
            }
        }

        #endregion


        #region IUpdatable

        public virtual void Update()
        {
        }

        #endregion
    }

    public class ControlsGroupViewModel<T> : ControlsGroupViewModel, IUpdatable<T>
    {
        #region IUpdatable

        /// <summary>
        /// Forwards the value unchanged to every child that implements IUpdatable of the same type;
        /// other children are skipped.
        /// </summary>
        public void Update(T value)
        {
            foreach (var a in Items.Select(p => p as IUpdatable<T>).IgnoreNulls())
            {
                a.Update(value);
            }
        }

        public void WriteChanges(T value)
        {
            foreach (var a in Items.Select(p => p as IUpdatable<T>).IgnoreNulls())
            {
                a.WriteChanges(value);
            }
        }

        #endregion
    }

    public class ControlsGroupViewModel<T1, T2> : ControlsGroupViewModel, IUpdatable<T1>
    {
        #region Fields

        /// <summary>
        /// Title, when given, turns the source into the group's DisplayName. Getter picks the part
        /// of the source that the children work on, and the optional Setter writes that part back.
        /// </summary>
        protected readonly System.Func<T1, string> Title;
        protected readonly System.Func<T1, T2> Getter;
        protected readonly System.Action<T2, T1> Setter;

        /// <summary>
        /// Holds the last value produced by Getter, refreshed on every Update and WriteChanges, and
        /// used as the fallback by the parse helpers.
        /// </summary>
        protected T2 CurrentValue;

        #endregion

        #region Constructors

        public ControlsGroupViewModel(System.Func<T1, string> title, System.Func<T1, T2> getter, System.Action<T2, T1> setter = null)
        {
            Title = title;
            Getter = getter;
            Setter = setter;
        }

        #endregion

        #region IUpdatable

        public virtual void Update(T1 value)
        {
            CurrentValue = Getter(value);
            // The icon refresh is tied to Title, so a group built without a title never calls
            // UpdateIcon.
            if (Title != null)
            {
                DisplayName = Title(value);
                UpdateIcon(CurrentValue);
            }
            foreach (var a in Items.Select(p => p as IUpdatable<T2>).IgnoreNulls())
            {
                a.Update(CurrentValue);
            }
        }

        protected virtual void UpdateIcon(T2 currentValue)
        {
        }

        public virtual void WriteChanges(T1 value)
        {
            CurrentValue = Getter(value);
            foreach (var a in Items.Select(p => p as IUpdatable<T2>).IgnoreNulls())
            {
                a.WriteChanges(CurrentValue);
            }
            // Setter runs last, after every child has received CurrentValue, and is skipped when
            // no setter was supplied.
            Setter?.Invoke(CurrentValue, value);
        }

        #endregion

        /// <summary>
        /// Rounds to two decimals and formats with '.' whatever the culture, so 3.14159 becomes
        /// "3.14".
        /// </summary>
        protected static string ToString(double value)
        {
            return System.Math.Round(value, 2).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses with default number formatting and rounds a successful result to two places, so
        /// "1.239" gives 1.24. Otherwise it applies the fallback getter to CurrentValue, and a null
        /// getter yields 0.
        /// </summary>
        protected double GetDoubleValue(string value, System.Func<T2, double> defaultGetter)
        {
            defaultGetter = defaultGetter ?? (_ => 0);
            if (double.TryParse(value, System.Globalization.NumberStyles.Any, new System.Globalization.NumberFormatInfo(), out double res))
            {
                return System.Math.Round(res, 2);
            }
            return System.Math.Round(defaultGetter.Invoke(CurrentValue), 2);
        }

        /// <summary>
        /// Uses the same parse-or-fallback as the double helper but does not round; unparsable text
        /// with a null getter gives 0.
        /// </summary>
        protected long GetLongValue(string value, System.Func<T2, long> defaultGetter)
        {
            defaultGetter = defaultGetter ?? (_ => 0);
            return long.TryParse(value, System.Globalization.NumberStyles.Any, new System.Globalization.NumberFormatInfo(), out long res) ? res : defaultGetter.Invoke(CurrentValue);
        }
    }
}

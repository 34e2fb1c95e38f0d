/*
 * Base view model for dashboard widgets. It keeps all child screens active and carries the state a
 * host binds to: visibility, highlight, size, and an unavailable status with text, icon, brush and
 * tooltip. Each notifying property setter returns early on an unchanged value before raising
 * change notification. A local cancellation source gives subclasses a token that ends on close.
 * Init links that source to an outside token, and Dispose cancels it.
 * WidgetWithBlockTypeUpdateViewModel adds visibility driven by the connected block type.
 */
using System;
using JetBrains.Annotations;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Caliburn.Micro;
using CommonKit;
using Net.Services.ASCD;
using ElbeBex.View;

namespace ElbeBex.Mds
{
	public class WidgetViewModel : ConductorAllActiveWithEvents<IScreen>, ManualMode.IWidget
	{
		/// <summary>
		/// Owned by the widget and cancelled and disposed in Dispose. It is the source of the
		/// Cancel token on which subclasses register their cleanup.
		/// </summary>
		private readonly CancellationTokenSource LocalCancel = new CancellationTokenSource();
		private bool _isVisible = true;
		/// <summary>
		/// Pushes every IsVisible change to subscribers of OnVisible.
		/// </summary>
		private readonly ObservableValue<bool> _onVisible = new ObservableValue<bool>();
		
		[CanBeNull]
		private string _statusToolTip;

		[CanBeNull]
		private string _statusIcon;

		[CanBeNull]
		private string _statusText;
		private bool _isUnavalabale;
		private Brush _statusIconBrush;
		private CancellationTokenRegistration _cancelRegistration;
		protected CancellationToken Cancel => LocalCancel.Token;

		
		/// <summary>
		/// Replaces the ItemsPanel of the widget's ItemsControl. It does nothing until a WidgetView
		/// is attached, which is why the subclasses shown call it from OnViewLoaded.
		/// </summary>
		public void UpdatePanelTemaplte(WidgetPanelType panelType)
		{
			var changeableView = GetView() as WidgetView;
			if (changeableView == null) return;

			switch (panelType)
			{
				case WidgetPanelType.StackPanelVertical:
					var verticalPanel = new FrameworkElementFactory(typeof(StackPanel));
					changeableView.ItemsControl.ItemsPanel = new ItemsPanelTemplate(verticalPanel);
					break;

				case WidgetPanelType.StackPanelHorizontal:
					var horizontalPanel = new FrameworkElementFactory(typeof (StackPanel));
					horizontalPanel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
					changeableView.ItemsControl.ItemsPanel = new ItemsPanelTemplate(horizontalPanel);

					// Only child views that already exist and are ContentControls get a 5-unit
					// right margin, which spaces out the horizontal row.
					foreach (var viewAware in changeableView.ItemsControl.ItemsSource)
					{
						var view = (viewAware as ViewAware)?.GetView();
						if (view == null) continue;
						(view as ContentControl)?.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 5, 0));
					}
					break;

				case WidgetPanelType.Dock:
					var dock = new FrameworkElementFactory(typeof(DockPanel));
					changeableView.ItemsControl.ItemsPanel = new ItemsPanelTemplate(dock);
					break;

				default:
					// Any value outside the three handled panel types throws.
					throw new ArgumentOutOfRangeException(nameof(panelType), panelType, null);
			}
		}

		public bool IsVisible
		{
			get { return _isVisible; }
			set
			{
				if (value == _isVisible) return;
				_isVisible = value;
				// Subscribers of OnVisible hear the change before bound views are notified.
				_onVisible.OnNext(_isVisible);
				NotifyOfPropertyChange(() => IsVisible);
			}
		}

		public IObservableValue<bool> OnVisible => _onVisible;

        public virtual Task<bool> Init(CancellationToken cancelToken)
        {
            // Dropping the previous registration keeps a repeated Init from linking several
            // outside tokens at once.
            _cancelRegistration.Dispose();
            // Cancelling the outside token cancels the local one. That ends everything registered
            // on Cancel, such as a subclass's sampler.
            _cancelRegistration = cancelToken.Register(() => LocalCancel?.Cancel(false));
            IsInit = true;
            return Task.FromResult(true);
        }

        public bool IsInit { get; protected set; }

        private bool _isHighlighted;

		public bool IsHighlighted
		{
			get { return _isHighlighted; }
			set
			{
				if (value == _isHighlighted) return;
				_isHighlighted = value;
				NotifyOfPropertyChange(() => IsHighlighted);
			}
		}

		public void GetHighlight()
		{
			IsHighlighted = true;
		}

		public void LostHighlight()
		{
			IsHighlighted = false;
		}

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

		private int? _height;

		public int? Height
		{
			get { return _height; }
			set
			{
				if (value == _height) return;
				_height = value;
				NotifyOfPropertyChange(() => Height);
			}
		}

		public void HideMe()
		{
			IsVisible = false;
		}

		public bool IsUnavalabale
		{
			get { return _isUnavalabale; }
			set
			{
				if (value == _isUnavalabale) return;
				_isUnavalabale = value;
				NotifyOfPropertyChange(() => IsUnavalabale);
			}
		}

		[CanBeNull]
		public string StatusText
		{
			get { return _statusText; }
			set
			{
				if (value == _statusText) return;
				_statusText = value;
				NotifyOfPropertyChange(() => StatusText);
			}
		}

		[CanBeNull]
		public string StatusIcon
		{
			get { return _statusIcon; }
			set
			{
				if (value == _statusIcon) return;
				_statusIcon = value;
				NotifyOfPropertyChange(() => StatusIcon);
			}
		}

		[CanBeNull]
		public Brush StatusIconBrush
		{
			get { return _statusIconBrush; }
			set
			{
				if (Equals(value, _statusIconBrush)) return;
				_statusIconBrush = value;
				NotifyOfPropertyChange(() => StatusIconBrush);
			}
		}

		[CanBeNull]
		public string StatusToolTip
		{
			get { return _statusToolTip; }
			set
			{
				if (value == _statusToolTip) return;
				_statusToolTip = value;
				NotifyOfPropertyChange(() => StatusToolTip);
			}
		}

		
		public void SetUnavalable(string message, string iconName, string toolTip, Brush iconBrush)
		{
			IsUnavalabale = true;
			StatusIconBrush = iconBrush;
			StatusText = message;
			StatusIcon = iconName;
			StatusToolTip = toolTip;
		}

		/// <summary>
		/// Clears the flag and the status strings but leaves StatusIconBrush as it was.
		/// </summary>
		public void SetAvalable()
		{
			IsUnavalabale = false;
			StatusIcon = null;
			StatusText = null;
			StatusToolTip = null;
		}

		protected override void OnDeactivate(bool close)
		{
			base.OnDeactivate(close);
			// Only a closing deactivation disposes the widget; a plain deactivation leaves it
			// intact.
			if (close)
			{
				Dispose();
			}
		}

		public virtual void Dispose()
		{
			// Unregistering first stops the outside token from reaching LocalCancel during
			// teardown. Cancelling before disposing runs the callbacks registered on Cancel.
			_cancelRegistration.Dispose();
			_onVisible?.Dispose();
			LocalCancel?.Cancel(false);
			LocalCancel?.Dispose();
		}
	}

	public class WidgetWithBlockTypeUpdateViewModel : WidgetViewModel, IUpdatable<EConnectedBlocksEnum>
	{
		/// <summary>
		/// Block-type updates arrive here and are passed to IsForThisBlock, which decides
		/// visibility.
		/// </summary>
		public void Update(EConnectedBlocksEnum value)
		{
			IsForThisBlock(value);
		}

		/// <summary>
		/// By default the widget is shown for any block. Subclasses override this to match a single
		/// block type.
		/// </summary>
		protected virtual void IsForThisBlock(EConnectedBlocksEnum value)
		{
			IsVisible = true;
		}

	    public void WriteChanges(EConnectedBlocksEnum value)
	    {
	    }
	}
}

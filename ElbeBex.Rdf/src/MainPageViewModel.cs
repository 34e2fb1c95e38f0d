/*
 * Builds the main RDF page from child view models and shows the latest bearing for the selected
 * channels. Every child view model, the frame subscription and a disposable view go onto one
 * stack. Dispose empties that stack. The path lifetime and channel filter are loaded from user
 * settings when the page is built and saved back when it is disposed. Closing the screen through
 * OnDeactivate runs that disposal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive.Linq;
using Caliburn.Micro;
using ElbeBex.Core;
using JetBrains.Annotations;
using ElbeBex.UrbNet;
using Net.Services;
using Net.Services.Trace;

namespace ElbeBex.Rdf
{
    /// <summary>
    /// NonShared makes MEF create a new instance for each import.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class MainPageViewModel : Caliburn.Micro.Screen, IDisposable
    {
        private TargetListViewModel _targets;
        private CommonStateViewModel _state;
        private AzimuthDisplayData _currentPath;
        private FrameListViewModel _frameList;
        private int _pathLifeTimeSec;
        private TimeSpan _pathLifeTime;
        private ChannelFilterViewModel _channelFilter;
        private ControlPanelViewModel _controlPanel;

        private readonly TimeSpan _sampleTime = TimeSpan.FromMilliseconds(100);
        /// <summary>
        /// Items come off this stack in reverse order. The view and the frame subscription are
        /// released before FrameList, Targets, ControlPanel and State.
        /// </summary>
        private readonly Stack<IDisposable> _handlers = new Stack<IDisposable>();
        private IRcuDriver _rcuDriver;
        private bool _isVisible;

        public MainPageViewModel(IRdfDriver rdfDriver,
            IRcuDriver rcuDriver,
            IWindowManager windowManager,
            IAuthService authService,
            IMapService map,
            [NotNull]RcuCTracer trace)
        {
            var driver = rdfDriver;
            _rcuDriver = rcuDriver;

            _handlers.Push(State = new CommonStateViewModel(driver));
            _handlers.Push(ControlPanel = new ControlPanelViewModel(rcuDriver, windowManager, authService, map, trace));
            _handlers.Push(Targets = new TargetListViewModel(driver));
            _handlers.Push(FrameList = new FrameListViewModel(driver));
            // Frames are filtered by the selected channels, buffered in 100 ms windows and reduced
            // to the last frame for each channel. The survivors are then assigned to CurrentPath
            // one after another. Example: a window of ch1, ch2, ch1 gives two assignments, ch1's
            // second frame then ch2's frame, so CurrentPath ends as ch2's frame. An empty window
            // assigns nothing. Until ChannelFilter is set at the end of the constructor, every
            // frame is dropped.
            _handlers.Push(driver.OnFrameAdd
                .Where(d => ChannelFilter != null && ChannelFilter.IsSelected(d.ChannelNumber))
                .Buffer(_sampleTime)
                .SelectMany(buff => from d in buff group d by d.ChannelNumber into d select d.Last())
                .Subscribe((d) =>
                {
                    CurrentPath = new AzimuthDisplayData(d.Direction, d.Freq, d.ChannelNumber, d.Brush);
                }));

            RdfAzimuthDisplaySettings settings = IoC.Get<IUserSettingsProvider>().GetAllUserSetting<RdfAzimuthDisplaySettings>();
            // No saved azimuth settings means a 60-second path lifetime is used.
            if (settings == null)
            {
                settings = new RdfAzimuthDisplaySettings()
                {
                    PathLifeTime = TimeSpan.FromSeconds(60)
                };
            }

            RdfChannelFilterDisplaySettings showSettings = IoC.Get<IUserSettingsProvider>().GetAllUserSetting<RdfChannelFilterDisplaySettings>();
            if (showSettings == null)
            {
                // No saved filter means int.MaxValue is used as the filter value.
                showSettings = new RdfChannelFilterDisplaySettings { Filter = int.MaxValue };
            }

            PathLifeTime = settings.PathLifeTime;
            // The cast truncates, and the PathLifeTimeSec setter then rewrites PathLifeTime from
            // whole seconds. Example: a saved 90.7 s becomes 90 s for both properties.
            PathLifeTimeSec = (int) settings.PathLifeTime.TotalSeconds;
            IsVisible = true;

            // This is assigned last because the frame pipeline reads ChannelFilter to decide which
            // channels to pass.
            ChannelFilter = new ChannelFilterViewModel
            {
                Filter = showSettings.Filter
            };
        }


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

        public ChannelFilterViewModel ChannelFilter
        {
            get { return _channelFilter; }
            set
            {
                if (Equals(value, _channelFilter)) return;
                _channelFilter = value;
                NotifyOfPropertyChange(() => ChannelFilter);
            }
        }


        /// <summary>
        /// A view that implements IDisposable is pushed here so Dispose releases it before the
        /// other handlers.
        /// </summary>
        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            if (view is IDisposable)
                _handlers.Push((IDisposable)view);
        }


        public ControlPanelViewModel ControlPanel
        {
            get { return _controlPanel; }
            set
            {
                if (Equals(value, _controlPanel)) return;
                _controlPanel = value;
                NotifyOfPropertyChange(() => ControlPanel);
            }
        }


        public TargetListViewModel Targets
        {
            get { return _targets; }
            private set
            {
                if (Equals(value, _targets)) return;
                _targets = value;
                NotifyOfPropertyChange(() => Targets);
            }
        }

        public CommonStateViewModel State
        {
            get { return _state; }
            private set
            {
                if (Equals(value, _state)) return;
                _state = value;
                NotifyOfPropertyChange(() => State);
            }
        }

        public AzimuthDisplayData CurrentPath
        {
            get { return _currentPath; }
            set
            {
                if (Equals(value, _currentPath)) return;
                _currentPath = value;
                NotifyOfPropertyChange(() => CurrentPath);
            }
        }


        public FrameListViewModel FrameList
        {
            get { return _frameList; }
            set
            {
                if (Equals(value, _frameList)) return;
                _frameList = value;
                NotifyOfPropertyChange(() => FrameList);
            }
        }


        /// <summary>
        /// Setting this also sets PathLifeTime from the whole seconds. Setting PathLifeTime
        /// directly does not update this property.
        /// </summary>
        public int PathLifeTimeSec
        {
            get { return _pathLifeTimeSec; }
            set
            {
                if (value == _pathLifeTimeSec) return;
                _pathLifeTimeSec = value;
                NotifyOfPropertyChange(() => PathLifeTimeSec);
                PathLifeTime = TimeSpan.FromSeconds(_pathLifeTimeSec);
            }
        }

        public TimeSpan PathLifeTime
        {
            get { return _pathLifeTime; }
            set
            {
                if (value.Equals(_pathLifeTime)) return;
                _pathLifeTime = value;
                NotifyOfPropertyChange(() => PathLifeTime);
            }
        }


        protected override void OnDeactivate(bool close)
        {
            // Only a real close disposes the page. A plain deactivation keeps the subscriptions
            // and child view models alive.
            if (close)
            {
                Dispose();
            }

            base.OnDeactivate(close);
        }

        /// <summary>
        /// Saves both settings, then pops and disposes every handler. A second call saves the
        /// settings again but finds the stack empty.
        /// </summary>
        public void Dispose()
        {
            IoC.Get<IUserSettingsProvider>().SetAllUserSetting(new RdfAzimuthDisplaySettings()
            {
                PathLifeTime = PathLifeTime,
            });

            // This reads ChannelFilter.Filter, which depends on the constructor having set
            // ChannelFilter.
            IoC.Get<IUserSettingsProvider>().SetAllUserSetting(new RdfChannelFilterDisplaySettings()
            {
                Filter = ChannelFilter.Filter
            });

            while (_handlers.Count != 0)
            {
                _handlers.Pop().Dispose();
            }
        }


        ~MainPageViewModel()
        {
        }
    }
}

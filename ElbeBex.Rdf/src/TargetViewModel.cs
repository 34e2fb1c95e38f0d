/*
 * Presents one target for display. Each RdfTarget update is copied into notifying properties and
 * kept as Model, and each DateTime tick recomputes how long the target has been tracked since its
 * first detection. Dispose only sets a flag, and after it both kinds of OnNext do nothing, so late
 * updates from the list or the timer no longer change the displayed values.
 */
using System;
using System.Windows.Media;
using Caliburn.Micro;
using JetBrains.Annotations;

namespace ElbeBex.Rdf {
  public class TargetViewModel : PropertyChangedBase, IObserver<RdfTarget>, IObserver<DateTime>, IDisposable {
    private double _direction;
    private double _backDirection;
    private int _channel;
    private int _frequency;
    private TimeSpan _lifeTime;
    private DateTime _firstDetectedTime;
    [NotNull]
    private RdfTarget _model;
    private Brush _brush;
    private int? _inputPower;
    
    /// <summary>
    /// Used for design-time rows; Model and the first-detection time keep their defaults until
    /// OnNext is called.
    /// </summary>
    public TargetViewModel() {
     
    }

    public TargetViewModel([NotNull] RdfTarget rdfTarget) {
      OnNext(rdfTarget);
    }

    [NotNull]
    public RdfTarget Model {
      get { return _model; }
    }

    public Brush Brush {
      get { return _brush; }
      set {
        if (Equals(value, _brush)) {
          return;
        }
        _brush = value;
        NotifyOfPropertyChange(() => Brush);
      }
    }

    public double Direction {
      get { return _direction; }
      set {
        if (value.Equals(_direction)) {
          return;
        }
        _direction = value;
        NotifyOfPropertyChange(() => Direction);
      }
    }

    public double BackDirection {
      get { return _backDirection; }
      set {
        if (value.Equals(_backDirection)) {
          return;
        }
        _backDirection = value;
        NotifyOfPropertyChange(() => BackDirection);
      }
    }

    public int Channel {
      get { return _channel; }
      set {
        if (value == _channel) {
          return;
        }
        _channel = value;
        NotifyOfPropertyChange(() => Channel);
      }
    }

    public int Frequency {
      get { return _frequency; }
      set {
        if (value == _frequency) {
          return;
        }
        _frequency = value;
        NotifyOfPropertyChange(() => Frequency);
      }
    }

    public TimeSpan LifeTime {
      get { return _lifeTime; }
      set {
        if (value.Equals(_lifeTime)) {
          return;
        }
        _lifeTime = value;
        NotifyOfPropertyChange(() => LifeTime);
      }
    }

    /// <summary>
    /// The backing field is nullable, so the first assignment of 0 still differs from the unset
    /// null and raises one notification; reading an unset value gives 0.
    /// </summary>
    public int InputPower {
      get { return _inputPower ?? 0; }
      set {
        if (value == _inputPower) {
          return;
        }
        _inputPower = value;
        NotifyOfPropertyChange(() => InputPower);
      }
    }

    public void OnNext(RdfTarget value) {
      if (IsDisposed) {
        return;
      }
      _model = value;
      Direction = value.Direction;
      BackDirection = value.BackDirection;
      Channel = value.ChannelNumber;
      Frequency = value.Frequency;
      // A target without a level is shown with power 0.
      InputPower = value.Level ?? 0;
      Brush = value.Brush;
      _firstDetectedTime = value.FirstDetectedTime;
    }

    public void OnNext(DateTime value) {
      if (IsDisposed) {
        return;
      }
      // For example, a target first detected at 10:00:00 and ticked at 10:00:05.5 gets a lifetime
      // of 5.5 seconds; the result is negative if the tick time is earlier than the first
      // detection.
      LifeTime = value - _firstDetectedTime;
    }

    public void OnError(Exception error) {
      OnCompleted();
    }

    public void OnCompleted() {
      Dispose();
    }

    public void Dispose() {
      IsDisposed = true;
    }

    public bool IsDisposed { get; private set; }
  }
}

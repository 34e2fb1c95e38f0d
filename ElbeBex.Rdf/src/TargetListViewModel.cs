/*
 * Keeps the on-screen list of targets in step with a driver. It seeds the list from the driver's
 * current targets, then applies the Begin, Update and End actions pushed through the driver's
 * observable, while a half-second timer refreshes every target's lifetime. Disposing, or the
 * action stream completing or failing, stops both subscriptions, and later actions are then
 * ignored.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Caliburn.Micro;
using JetBrains.Annotations;
using NLog;

namespace ElbeBex.Rdf {
  public class TargetListViewModel : Conductor<TargetViewModel>.Collection.OneActive, IDisposable,
    IObserver<RdfTargetAction> {

    private readonly Logger _logger = LogManager.GetCurrentClassLogger();
    private IRdfDriver _driver;
    private readonly IDisposable _targetActionSubscribe;
    [NotNull]
    private readonly IDisposable _timerSubscribe;

    public TargetListViewModel() {
      // The timer starts in both constructors because the driver constructor chains to this one;
      // in design mode three empty rows are added for the designer.
      _timerSubscribe = Observable.Interval(TimeSpan.FromMilliseconds(500)).Subscribe(Tick);
      if (Execute.InDesignMode) {
        ActivateItem(new TargetViewModel());
        ActivateItem(new TargetViewModel());
        ActivateItem(new TargetViewModel());
      }
    }

    private void Tick(long time) {
      try {
        Execute.OnUIThread(() => {
          // ToArray makes the loop work on a snapshot of the items rather than on the live
          // collection.
          foreach (var targetViewModel in Items.ToArray()) {
            targetViewModel.OnNext(DateTime.Now);
          }
        });
      }
      catch (Exception e) {
        _logger.Error(e, "Tick exception");
      }
    }

    public TargetListViewModel([NotNull] IRdfDriver driver) : this() {
      _driver = driver;
      _targetActionSubscribe = _driver.OnTargetAction.Subscribe(this);
      foreach (var target in _driver.CurrentTargets.Select(d => new TargetViewModel(d))) {
        ActivateItem(target);
      }
    }

    public void Dispose() {
      if (_timerSubscribe != null) {
        _timerSubscribe.Dispose();
      }
      if (_targetActionSubscribe != null) {
        _targetActionSubscribe.Dispose();
      }
      IsDisposed = true;
    }

    public bool IsDisposed { get; private set; }

    public void OnNext(RdfTargetAction value) {
      if (IsDisposed) {
        return;
      }
      switch (value.Action) {
        case RdfTargetActionEnum.Begin:
          // A new target is dropped if one with the same channel number is already listed, while
          // Update and End match by ID; actions for IDs not in the list are ignored.
          var existTarget = Items.FirstOrDefault(d => d.Model.ChannelNumber == value.Target.ChannelNumber);
          if (existTarget != null) {
            return;
          }
          ActivateItem(new TargetViewModel(value.Target));
          break;
        case RdfTargetActionEnum.Update:
          var target = Items.FirstOrDefault(d => d.Model.ID == value.Target.ID);
          if (target == null) {
            return;
          }
          target.OnNext(value.Target);
          break;
        case RdfTargetActionEnum.End:
          var targetViewModel = Items.FirstOrDefault(d => d.Model.ID == value.Target.ID);
          if (targetViewModel == null) {
            return;
          }
          Items.Remove(targetViewModel);
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    public void OnError(Exception error) {
      OnCompleted();
    }

    public void OnCompleted() {
      Dispose();
    }
   
  }
}

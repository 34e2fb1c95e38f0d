/*
 * Keeps the live list of faults. Each ItemStateChangedEvent adds or updates an item when the
 * cause's state is not Normal, and removes it when the state returns to Normal; items are matched
 * by cause Id. Selecting an item bubbles a GoToTileEvent for its tile. Once the token passed in at
 * construction is cancelled, both event handling and selection changes are ignored.
 */
using System;
using System.Linq;
using System.Threading;
using Caliburn.Micro;
using ElbeBex.View;

namespace ElbeBex.DmRcu
{
  public class ProblemListViewModel : ConductorActiveWithEvents<ProblemItemViewModel>, IDisposable, IEventHanlde<ItemStateChangedEvent>
  {
    ProblemItemViewModel _selectedItem;
    private readonly CancellationToken _cancel;

    public ProblemListViewModel(CancellationToken cancel)
    {
      DisplayName = DmsRS.ProblemListViewModel_ProblemListViewModel_Problems;
      _cancel = cancel;
    }

    /// <summary>
    /// Выбраная модель
    /// </summary>
    public ProblemItemViewModel SelectedItem
    {
      get { return _selectedItem; }
      set
      {
        // After cancellation, selection does not change and no navigation event is raised.
        if (_cancel.IsCancellationRequested) return;
        if (Equals(value, _selectedItem)) return;
        _selectedItem = value;
        // Setting the selection to null clears it without bubbling any event.
        if (value != null)
          Buble(new GoToTileEvent(value.Tile));
        NotifyOfPropertyChange(() => SelectedItem);
      }
    }

    #region IDisposable 

    public void Dispose()
    {
    }

    protected override void OnDeactivate(bool close)
    {
      base.OnDeactivate(close);

      if (close)
      {
        Dispose();
      }
    }

    #endregion

    public void RemoveProblem(CauseViewModel cause)
    {
      var found = Find(cause.Id);
      if (found != null)
        Items.Remove(found);
    }

    public void AddProblem(CauseViewModel cause)
    {
      var found = Find(cause.Id);
      if (found == null)
      {
        // A new item is built from the cause and then given the same State and Message again. For
        // an existing item, these two assignments are the only update, so its tile, details and
        // timestamp keep their first values.
        found = new ProblemItemViewModel(cause);
        ActivateItem(found);
      }
      found.State = cause.State;
      found.Description = cause.Message;
    }

    /// <summary>
    /// Возвращает модель с указанным id неисправности 
    /// </summary>
    /// <param name="id">id неисправности</param>
    /// <returns>Найденная модель</returns>
    private ProblemItemViewModel Find(string id)
    {
      // Linear scan that returns the first item whose Id equals the given id, compared ordinally.
      // A null id matches an item whose Id is null.
      return Items.FirstOrDefault(item => item.Id == id);
    }

    public void Hanlde(ItemStateChangedEvent message)
    {
      if (_cancel.IsCancellationRequested)
        return;
      // Any state other than Normal counts as a fault.
      if (message.Cause.State != StateEnum.Normal)
        AddProblem(message.Cause);
      else
        RemoveProblem(message.Cause);
    }
  }
}

/*
 * Models one fault shown in the fault list, built from a cause and the tile it depends on. The
 * constructor captures the tile's details, its parent path and its disabled state, and stamps the
 * current time. Later updates come through the State and Description setters; the State and
 * PrevState setters keep their localized strings in step. Filter matches a search string against
 * the displayed texts.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using JetBrains.Annotations;
using TELSAVEL.DM;

namespace ElbeBex.DmRcu
{
  /// <summary>
  /// Модель неисправности для плитки
  /// </summary>
  [UsedImplicitly]
  public class ProblemItemViewModel : PropertyChangedBase, IHaveDisplayName
  {
    StateEnum _state;
    DateTime _dateTime;
    string _description;
    /// <summary>
    /// Название плитки в иерархии неисправностей
    /// </summary>
    string _displayName;
    StateEnum _prevState;
    string _disabledText;
    TileViewModel _tile;
    string _dateTimeString;
    string _prevStateString;
    string _stateString;

    /// <summary>
    /// Requires message.DependentTile to be non-null, because Tile is dereferenced for Details,
    /// DisplayName and DisabledText.
    /// </summary>
    public ProblemItemViewModel([NotNull] CauseViewModel message)
    {
      Tile = message.DependentTile;

      State = message.State;
      // By this point the State setter has already stored the localized name. This line replaces
      // it with the message's own text. A later State assignment restores the localized text even
      // for the same state, because the setter's guard also compares StateString.
      StateString = message.StateString;
      PrevState = message.PrevState;
      // Holds GetPersistentCopy of each of the tile's details as they are at construction time.
      // Nothing in this class refreshes the collection later.
      Details = new BindableCollection<CauseViewModel>(Tile.Details.Select(a => a.GetPersistentCopy()));
      // Assigned through the property so that DateTimeString is filled as well.
      DateTime = DateTime.Now;
      // Builds a slash path from the parents' names: empty names are dropped, repeats collapse to
      // their first occurrence, and the order is reversed. For example, parents named A, B, B, C
      // give "C/B/A".
      DisplayName = string.Join("/", Tile.GetParents().Where(a => !string.IsNullOrEmpty(a.DisplayName)).Select(a => a.DisplayName).Distinct().Reverse());
      Description = message.Message;
      Id = message.Id;
      // Captured once; nothing in this class updates it if the tile is toggled later.
      DisabledText = Tile.IsDisabled ? "Отключено" : "Включено";
    }

    /// <summary>
    /// Текст статуса отключено
    /// </summary>
    public string DisabledText
    {
      get { return _disabledText; }
      set
      {
        if (value == _disabledText) return;
        _disabledText = value;
        NotifyOfPropertyChange(() => DisabledText);
      }
    }

    /// <summary>
    /// РЦУ, к которой привязана неисправность
    /// </summary>
    public TileViewModel Tile
    {
      get
      {
        return _tile;
      }
      private set
      {
        if (Equals(value, _tile)) return;
        _tile = value;
        NotifyOfPropertyChange(() => Tile);
      }
    }

    /// <summary>
    /// Дата и время появления неисправности
    /// </summary>
    public DateTime DateTime
    {
      get { return _dateTime; }
      set
      {
        if (value.Equals(_dateTime)) return;
        _dateTime = value;
        // Uses the current culture's short date and time patterns.
        DateTimeString = value.ToShortDateString() + " " + value.ToShortTimeString();
        NotifyOfPropertyChange(() => DateTime);
        NotifyOfPropertyChange(() => DateTimeString);
      }
    }

    /// <summary>
    /// Дата и время появлениия неисправности
    /// </summary>
    public string DateTimeString
    {
      get { return _dateTimeString; }
      private set
      {
        if (value == _dateTimeString)return;
        _dateTimeString = value;
        NotifyOfPropertyChange(() => DateTimeString);
      }
    }

    /// <summary>
    /// Подробности
    /// </summary>
    public IObservableCollection<CauseViewModel> Details
    {
      get;
      private set;
    }

    /// <summary>
    /// Информативное описание неисправности
    /// </summary>
    public string Description
    {
      get { return _description; }
      set
      {
        if (value == _description)return;
        _description = value;
        NotifyOfPropertyChange(() => Description);
      }
    }

    /// <summary>
    /// Новый статус
    /// </summary>
    public StateEnum State
    {
      get { return _state; }
      set
      {
        // Returns early only when both the value and its localized text already match. A
        // StateString that was overwritten from the message is therefore re-localized even when
        // the state itself is unchanged.
        if (value == _state && StateEnumLocalize.GetDisplayName(value) == StateString)return;
        _state = value;
        StateString = StateEnumLocalize.GetDisplayName(value);
        NotifyOfPropertyChange(() => State);
        NotifyOfPropertyChange(() => StateString);
      }
    }

    /// <summary>
    /// Новый статус
    /// </summary>
    public string StateString
    {
      get { return _stateString; }
      private set
      {
        if (value == _stateString)return;
        _stateString = value;
        NotifyOfPropertyChange(() => StateString);
      }
    }

    /// <summary>
    /// Предыдущий статус
    /// </summary>
    public StateEnum PrevState
    {
      get { return _prevState; }
      set
      {
        // Same rule as State: it skips only when the value and the localized PrevStateString both
        // already match.
        if (value == _prevState && StateEnumLocalize.GetDisplayName(value) == PrevStateString)return;
        _prevState = value;
        PrevStateString = StateEnumLocalize.GetDisplayName(value);
        NotifyOfPropertyChange(() => PrevState);
        NotifyOfPropertyChange(() => PrevStateString);
      }
    }

    /// <summary>
    /// Empty or whitespace input matches everything. Otherwise each space-separated word must
    /// occur, ignoring case, in at least one of five texts: DisplayName, DisabledText,
    /// Tile.NetPath, StateString or PrevStateString. Null texts never match. For example, "site
    /// откл" passes for DisplayName "Site/Rack" with DisabledText "Отключено", but "site foo"
    /// fails.
    /// </summary>
    public bool Filter(string value)
    {
      if (string.IsNullOrWhiteSpace(value))
        return true;
      foreach (var s in value.Split(' ').Where(a => !string.IsNullOrWhiteSpace(a)))
        if (DisplayName?.IndexOf(s, 0, StringComparison.InvariantCultureIgnoreCase) >= 0 ||
          DisabledText?.IndexOf(s, 0, StringComparison.InvariantCultureIgnoreCase) >= 0 ||
          Tile.NetPath?.IndexOf(s, 0, StringComparison.InvariantCultureIgnoreCase) >= 0 ||
          StateString?.IndexOf(s, 0, StringComparison.InvariantCultureIgnoreCase) >= 0 ||
          PrevStateString?.IndexOf(s, 0, StringComparison.InvariantCultureIgnoreCase) >= 0)
          continue;
        else
          return false;
      return true;
    }

    /// <summary>
    /// Строковое представление предыдущего состояния
    /// </summary>
    public string PrevStateString
    {
      get { return _prevStateString; }
      private set
      {
        if (value == _prevStateString)return;
        _prevStateString = value;
        NotifyOfPropertyChange(() => PrevStateString);
      }
    }

    /// <summary>
    /// Имя модели для отображения
    /// </summary>
    public string DisplayName
    {
      get { return _displayName; }
      set
      {
        if (value == _displayName)return;
        _displayName = value;
        NotifyOfPropertyChange(() => DisplayName);
      }
    }

    /// <summary>
    /// Идентификатор неисправности
    /// </summary>
    public string Id { get; set; }
  }
}

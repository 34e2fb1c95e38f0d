/*
 * Keeps a list of tiles that are in a non-Ok state and flagged as a problem cause, adding or
 * removing an entry for each TileStateChangedEvent it handles. Each ProblemItemViewModel captures
 * the tile's details, parent path and creation time, and keeps localized state text for display
 * and filtering. Adds and removes run on the UI thread, and AddProblem reuses any entry with the
 * same tile Id. Selection syncs both ways: a selection made in this list bubbles a
 * SelectMeTileEvent to the parent hub, while SelectThisTileEvent sets the selection without
 * bubbling it back.
 */
using System;
using System.Linq;
using System.Threading;
using Caliburn.Micro;
using ElbeBex.View;

namespace ElbeBex.Diag
{
	public class ProblemItemViewModel : PropertyChangedBase, IHaveDisplayName
	{
		private StateEnum _state;

		private DateTime _dateTime;
		private string _description;
		private string _displayName;
		private StateEnum _prevState;
		private string _disabledText;
		private TileViewModel _tile;

		private string _dateTimeString;
		private string _prevStateString;
		private string _stateString;

		public ProblemItemViewModel(TileViewModel tile, StateEnum prevState)
		{
			Tile = tile;
			Id = tile.Id;
			State = tile.State;
			PrevState = prevState;
			Details = new BindableCollection<CauseViewModel>(Tile.Details.Select(a => a.GetPersistentCopy()));

			DateTime = DateTime.Now;
			DisplayName = tile.DisplayName;
			// Distinct runs before Reverse, so the first occurrence of a name is kept. For
			// example, if GetParents yields "Pump" and then "Hall", the result is "Hall.Pump".
			Description =
				string.Join(".",
					tile.GetParents().Select(a => a.DisplayName).Distinct().Reverse());

			DisabledText = Tile.IsDisabled ? DiagRS.Diag_IsDisabled : DiagRS.Diag_IsEnabled;
		}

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

		public TileViewModel Tile
		{
			get { return _tile; }
			private set
			{
				if (Equals(value, _tile)) return;
				_tile = value;
				NotifyOfPropertyChange(() => Tile);
			}
		}

		public DateTime DateTime
		{
			get { return _dateTime; }
			set
			{
				if (value.Equals(_dateTime)) return;
				_dateTime = value;
				// DateTimeString is only recomputed here, so it always matches the last DateTime
				// that was set.
				DateTimeString = value.ToShortDateString() + " " + value.ToShortTimeString();

				NotifyOfPropertyChange(() => DateTime);
				NotifyOfPropertyChange(() => DateTimeString);
			}
		}

		public string DateTimeString
		{
			get { return _dateTimeString; }
			private set
			{
				if (value == _dateTimeString) return;
				_dateTimeString = value;
				NotifyOfPropertyChange(() => DateTimeString);
			}
		}

		public IObservableCollection<CauseViewModel> Details { get; private set; }

		public string Description
		{
			get { return _description; }
			set
			{
				if (value == _description) return;
				_description = value;
				NotifyOfPropertyChange(() => Description);
			}
		}

		public StateEnum State
		{
			get { return _state; }
			set
			{
				// The guard also compares the text. On construction _state defaults to Alarm, so a
				// tile already in Alarm still passes because StateString is still null, and the
				// text gets filled in.
				if (value == _state && StateEnumLocalize.GetDisplayName(value) == StateString) return;

				_state = value;
				StateString = StateEnumLocalize.GetDisplayName(value);
				NotifyOfPropertyChange(() => State);
				NotifyOfPropertyChange(() => StateString);
			}
		}

		public string StateString
		{
			get { return _stateString; }
			private set
			{
				if (value == _stateString) return;
				_stateString = value;
				NotifyOfPropertyChange(() => StateString);
			}
		}

		public StateEnum PrevState
		{
			get { return _prevState; }
			set
			{
				// The text check works as in State, so the first assignment fills PrevStateString
				// even when the value equals the default.
				if (value == _prevState && StateEnumLocalize.GetDisplayName(value) == PrevStateString) return;

				_prevState = value;
				PrevStateString = StateEnumLocalize.GetDisplayName(value);

				NotifyOfPropertyChange(() => PrevState);
				NotifyOfPropertyChange(() => PrevStateString);
			}
		}

		/// <summary>
		/// Matches if every word of the filter occurs, ignoring case, in at least one of the five
		/// texts; a null text counts as no match. "pump alarm" passes only if both words are found
		/// somewhere. A blank filter matches everything.
		/// </summary>
		public bool Filter(string value)
		{
			if (string.IsNullOrWhiteSpace(value))
			{
				return true;
			}

			// Splitting on single spaces leaves empty pieces where spaces repeat; this Where drops
			// them.
			foreach (var o in value.Split(' ').Where(a => !string.IsNullOrWhiteSpace(a)))
			{
				if (
					((DisplayName?.IndexOf(o, 0, StringComparison.InvariantCultureIgnoreCase) ?? -1) < 0)
					&& ((DisabledText?.IndexOf(o, 0, StringComparison.InvariantCultureIgnoreCase) ?? -1) < 0)
					&& ((Tile.NetPath?.IndexOf(o, 0, StringComparison.InvariantCultureIgnoreCase) ?? -1) < 0)
					&& ((StateString?.IndexOf(o, 0, StringComparison.InvariantCultureIgnoreCase) ?? -1) < 0)
					&& ((PrevStateString?.IndexOf(o, 0, StringComparison.InvariantCultureIgnoreCase) ?? -1) < 0))
				{
					return false;	
				}
			}

			return true;
		}

		public string PrevStateString
		{
			get { return _prevStateString; }
			private set
			{
				if (value == _prevStateString) return;
				_prevStateString = value;
				NotifyOfPropertyChange(() => PrevStateString);
			}
		}

		public string DisplayName
		{
			get { return _displayName; }
			set
			{
				if (value == _displayName) return;
				_displayName = value;
				NotifyOfPropertyChange(() => DisplayName);
			}
		}

		public string Id { get; set; }
	}

	public class ProblemListViewModel : Conductor<ProblemItemViewModel>.Collection.OneActive, IDisposable, IEventHub, IEventHanlde<TileStateChangedEvent>, IEventHanlde<SelectThisTileEvent>
	{
		private ProblemItemViewModel _selectedItem;

		private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
		private bool _isInternalChange;

		public ProblemListViewModel()
		{
			DisplayName = DiagRS.ProblemListViewModel_ProblemListViewModel_DisplayName;
		}

		/// <summary>
		/// Handles the message here first if this class handles that message type, then passes it
		/// to the parent if the parent is a hub.
		/// </summary>
		public virtual void Buble<TMessage>(TMessage msg)
		{
			(this as IEventHanlde<TMessage>)?.Hanlde(msg);

			var parent = Parent as IEventHub;
			parent?.Buble(msg);
		}

		public virtual void Tunnel<TMessage>(TMessage msg)
		{
			(this as IEventHanlde<TMessage>)?.Hanlde(msg);

			foreach (var a in GetChildren().Where(a => a is IEventHub).Cast<IEventHub>())
			{
				a.Tunnel(msg);
			}
		}

		public ProblemItemViewModel SelectedItem
		{
			get { return _selectedItem; }
			set
			{
				if (Equals(value, _selectedItem)) return;
				_selectedItem = value;

				// _isInternalChange blocks the bubble when the selection came from
				// SelectThisTileEvent, so that event is not echoed back. Clearing the selection
				// never bubbles.
				if (value != null && !_isInternalChange)
				{
					this.Buble(new SelectMeTileEvent(value.Tile));
				}

				NotifyOfPropertyChange(() => SelectedItem);
			}
		}

		public void Dispose()
		{
			_cancel.Dispose();
		}

		protected override void OnDeactivate(bool close)
		{
			base.OnDeactivate(close);

			// The token source is disposed only when the deactivation closes the view model.
			if (close) Dispose();
		}

		public void RemoveProblem(TileViewModel node)
		{
			// Queues the change to the UI thread so Items is only modified there.
			Execute.OnUIThread(delegate
			{
				var problem = Find(node);

				if (problem != null)
				{
					Items.Remove(problem);
				}
			});
		}

		public void AddProblem(TileViewModel tile, StateEnum prevState)
		{
			Execute.OnUIThread(delegate
			{
				var problem = Find(tile);

				if (problem == null)
				{
					problem = new ProblemItemViewModel(tile, prevState);
					ActivateItem(problem);
				}

				// An existing entry also gets the new state, but its PrevState stays as it was
				// when the entry was first added.
				problem.State = tile.State;
			});
		}

		private ProblemItemViewModel Find(TileViewModel node)
		{
			// Iterates over a copy of Items, so the lookup does not run over the live collection.
			foreach (var problemItem in Items.ToArray())
			{
				if (problemItem.Id == node.Id)
				{
					return problemItem;
				}
			}

			return null;
		}

		public void Hanlde(TileStateChangedEvent message)
		{
			// A tile is listed only while it is not Ok and is marked ProblemCause; any other state
			// change removes it.
			if (message.Tile.State != StateEnum.Ok && message.Tile.ProblemCause)
			{
				AddProblem(message.Tile, message.PrevState);
			}
			else
			{
				RemoveProblem(message.Tile);
			}
		}

		public void Hanlde(SelectThisTileEvent message)
		{
			// Matches by Tile reference, unlike Find, which compares Id.
			var p = Items.FirstOrDefault(a => a.Tile == message.Tile);

			if (p != null)
			{
				// The flag is set only for this assignment and cleared right after it.
				_isInternalChange = true;
				SelectedItem = p;
				_isInternalChange = false;
			}
		}
	}
}

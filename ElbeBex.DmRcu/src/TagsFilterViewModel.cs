/*
 * Base for filters that learn their choices from the trace stream. The first time a tag value
 * taken by the subclass's GetTagValue is seen, it becomes a checked item. Checked names are joined
 * into Text, and GenerateFilter turns them into a predicate over events. Subscriptions to item
 * check changes are stacked and released together with the items in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using CommonKit;

namespace ElbeBex.DmRcu
{
  public abstract class TagsFilterViewModel : Conductor<TagsFilterItemViewModel>.Collection.OneActive, IFilter, IDisposable
  {
    /// <summary>
    /// Records every tag value already turned into an item, so repeated values add nothing. Nothing
    /// here removes entries from it.
    /// </summary>
    readonly HashSet<string> _hashSet = new HashSet<string>();
    readonly object _sync = new object();
    bool _isNotEmpty;
    readonly Stack<IDisposable> _subscriptions = new Stack<IDisposable>(); 
    string _text;

    /// <summary>
    /// Возвращает значения тега из запроса, по которому будет проходить фильтрация на ui потоке
    /// </summary>
    /// <param name="model">Модель с информацией о пакете</param>
    /// <returns>Строка, содержащаяся внутри тега</returns>
    protected abstract string GetTagValue(TraceEventViewModel model);

    public void OnMessage(TraceEventViewModel info)
    {
      var value = GetTagValue(info);
      // Serializes the duplicate check and the item creation; GetTagValue is called before the
      // lock is taken.
      lock (_sync)
      {
        // Blank or whitespace values never become items.
        if (string.IsNullOrWhiteSpace(value))
          return;
        if (!_hashSet.Add(value))
          return;
        IsNotEmpty = true;
        var vm = new TagsFilterItemViewModel(value);
        ActivateItem(vm);
        // Every toggle of this item rebuilds Text.
        _subscriptions.Push(vm.OnChecked.Subscribe(b => { UpdateText();}));
        UpdateText();
      }
    }

    public void UpdateText()
    {
      // Joins the checked names with commas, without spaces, in item order; for example, checked
      // "a" and "c" give "a,c".
      Text = string.Join(",", Items.Where(a => a.IsChecked).Select(a => a.DisplayName));
    }

    public string Text
    {
      get { return _text; }
      set
      {
        if (value == _text) return;
        _text = value;
        NotifyOfPropertyChange(() => Text);
      }
    }

    public Func<TraceEventViewModel, bool> GenerateFilter()
    {
      // The checked names are captured now, so later toggles need a new call. Events with a blank
      // tag always pass: with only "a" checked, tags "a" and "" pass and "b" fails.
      var filter = new HashSet<string>(Items.Where(a => a.IsChecked).Select(a => a.Name));
      return a => string.IsNullOrWhiteSpace(GetTagValue(a)) || filter.Contains(GetTagValue(a));
    }

    public bool IsNotEmpty
    {
      get { return _isNotEmpty; }
      set
      {
        if (value == _isNotEmpty) return;
        _isNotEmpty = value;
        NotifyOfPropertyChange(() => IsNotEmpty);
      }
    }

    public void Dispose()
    {
      _subscriptions.ForEach(a=>a?.Dispose());
      Items.ForEach(a=> a?.Dispose());
    }
  }
}

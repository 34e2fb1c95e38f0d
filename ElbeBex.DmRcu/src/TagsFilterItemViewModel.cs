/*
 * One checkable tag value inside a tag filter. It starts checked and publishes each change of
 * IsChecked through OnChecked, which the owning filter subscribes to so it can rebuild its summary
 * text. Name holds the tag value used for matching, and DisplayName the text shown.
 */
using System;
using System.Reactive.Subjects;
using Caliburn.Micro;

namespace ElbeBex.DmRcu
{
  public class TagsFilterItemViewModel : PropertyChangedBase, IHaveDisplayName, IDisposable
  {
    private bool _isChecked;
    private string _displayName;
    private readonly Subject<bool> _onChecked = new Subject<bool>();

    public TagsFilterItemViewModel(string name)
    {
      // Set before anyone can subscribe, so this initial true is never observed through OnChecked.
      IsChecked = true;
      DisplayName = name;
      Name = name;
    }

    public string DisplayName
    {
      get
      {
        return _displayName;
      }
      set
      {
        if (value == _displayName) return;
        _displayName = value;
        NotifyOfPropertyChange(() => DisplayName);
      }
    }

    public bool IsChecked
    {
      get { return _isChecked; }
      set
      {
        if (value == _isChecked) return;
        _isChecked = value;     
        // Published only on real changes, and before the property-change notification.
        _onChecked.OnNext(_isChecked);
        NotifyOfPropertyChange(() => IsChecked);
      }
    }

    public IObservable<bool> OnChecked
    {
      get { return _onChecked; }
    }
    public string Name { get; set; }

    public void Dispose()
    {
      _onChecked?.Dispose();
    }
  }
}

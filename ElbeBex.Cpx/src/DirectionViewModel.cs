/*
 * Holds sixteen boolean flags, Dir0 to Dir15, as bindable properties that raise Caliburn.Micro
 * change notifications. In single-flag mode a setter first clears every flag and then notifies all
 * sixteen, so at most one flag stays true; otherwise each flag changes and notifies alone. Set
 * maps a number to the matching property, so callers that pass an index get the same exclusivity
 * and notifications as a binding that writes the property.
 */
using Caliburn.Micro;

namespace ElbeBex.Cpx
{
  public class DirectionViewModel : PropertyChangedBase
  {
    /// <summary>
    /// Fixed at construction for the life of the object; every setter checks it to decide whether
    /// the other fifteen flags are cleared and which notifications are raised.
    /// </summary>
    private readonly bool _singleFlagActive;

    /// <summary>
    /// Pass true for a single-choice set, as UnitViewModel does for its local directions; all
    /// sixteen flags start false either way.
    /// </summary>
    public DirectionViewModel(bool singleFlagActive)
    {
      _singleFlagActive = singleFlagActive;
    }

    /// <summary>
    /// Writes all sixteen backing fields directly and raises no notification, so bound views go
    /// stale until NotifyAllChanged runs; in single-flag mode the setters always follow it with
    /// that call.
    /// </summary>
    public void SetAll(bool b)
    {
      _dir0 = b;
      _dir1 = b;
      _dir2 = b;
      _dir3 = b;
      _dir4 = b;
      _dir5 = b;
      _dir6 = b;
      _dir7 = b;
      _dir8 = b;
      _dir9 = b;
      _dir10 = b;
      _dir11 = b;
      _dir12 = b;
      _dir13 = b;
      _dir14 = b;
      _dir15 = b;
    }

    /// <summary>
    /// Raises a change notification for each of the sixteen properties, needed after SetAll because
    /// any of them may have flipped without one.
    /// </summary>
    public void NotifyAllChanged()
    {
      NotifyOfPropertyChange(() => Dir0);
      NotifyOfPropertyChange(() => Dir1);
      NotifyOfPropertyChange(() => Dir2);
      NotifyOfPropertyChange(() => Dir3);
      NotifyOfPropertyChange(() => Dir4);
      NotifyOfPropertyChange(() => Dir5);
      NotifyOfPropertyChange(() => Dir6);
      NotifyOfPropertyChange(() => Dir7);
      NotifyOfPropertyChange(() => Dir8);
      NotifyOfPropertyChange(() => Dir9);
      NotifyOfPropertyChange(() => Dir10);
      NotifyOfPropertyChange(() => Dir11);
      NotifyOfPropertyChange(() => Dir12);
      NotifyOfPropertyChange(() => Dir13);
      NotifyOfPropertyChange(() => Dir14);
      NotifyOfPropertyChange(() => Dir15);
    }

    private bool _dir0;

    public bool Dir0
    {
      get { return _dir0; }
      set
      {
        // An unchanged value returns here before anything else, so in single-flag mode writing
        // false to a flag that is already false leaves the other flags untouched.
        if (value.Equals(_dir0))
          return;
        // Clearing first and then writing the new value keeps at most one flag true. Example with
        // Dir3 true: setting Dir0 to true clears Dir3, sets Dir0 and notifies all sixteen; setting
        // Dir3 to false instead clears everything and leaves no flag true.
        if (_singleFlagActive)
          SetAll(false);
        _dir0 = value;
        // A notification for Dir0 alone would not tell the view about the flag SetAll just
        // cleared, so single-flag mode notifies all sixteen.
        if (_singleFlagActive)
          NotifyAllChanged();
        else
          NotifyOfPropertyChange(() => Dir0);
      }
    }

    private bool _dir1;

    /// <summary>
    /// Dir1 through Dir15 repeat Dir0's setter with their own field; a change to these rules has to
    /// be made in all sixteen setters, in SetAll and in NotifyAllChanged to keep them in step.
    /// </summary>
    public bool Dir1
    {
      get { return _dir1; }
      set
      {
        if (value.Equals(_dir1))
          return;
        if (_singleFlagActive)
          SetAll(false);
        _dir1 = value;
        if (_singleFlagActive)
          NotifyAllChanged();
        else
          NotifyOfPropertyChange(() => Dir1);
      }
    }

    private bool _dir2;

    public bool Dir2
    {
      get { return _dir2; }
      set
      {
        if (value.Equals(_dir2))
          return;
        if (_singleFlagActive)
          SetAll(false);
        _dir2 = value;
        if (_singleFlagActive)
          NotifyAllChanged();
        else
          NotifyOfPropertyChange(() => Dir2);
      }
    }

    private bool _dir3;

    public bool Dir3
    {
      get { return _dir3; }
      set
      {
        if (value.Equals(_dir3))
          return;
        if (_singleFlagActive)
          SetAll(false);
        _dir3 = value;
        if (_singleFlagActive)
          NotifyAllChanged();
        else
          NotifyOfPropertyChange(() => Dir3);
      }
    }

    private bool _dir4;

    public bool Dir4
    {
      get { return _dir4; }
      set
      {
        if (value.Equals(_dir4))
          return;
        if (_singleFlagActive)
          SetAll(false);
        _dir4 = value;
        if (_singleFlagActive)
          NotifyAllChanged();
        else
          NotifyOfPropertyChange(() => Dir4);
      }
    }

    private bool _dir5;

    public bool Dir5
    {
      get { return _dir5; }
      set
      {
        if (value.Equals(_dir5))
          return;
        if (_singleFlagActive)
          SetAll(false);
        _dir5 = value;
        if (_singleFlagActive)
          NotifyAllChanged();
        else
          NotifyOfPropertyChange(() => Dir5);
      }
    }

    private bool _dir6;

    public bool Dir6
    {
      get { return _dir6; }
      set
      {
        if (value.Equals(_dir6))
          return;
        if (_singleFlagActive)
          SetAll(false);
        _dir6 = value;
        if (_singleFlagActive)
          NotifyAllChanged();
        else
          NotifyOfPropertyChange(() => Dir6);
      }
    }

    private bool _dir7;

    public bool Dir7
    {
      get { return _dir7; }
      set
      {
        if (value.Equals(_dir7))
          return;
        if (_singleFlagActive)
          SetAll(false);
        _dir7 = value;
        if (_singleFlagActive)
          NotifyAllChanged();
        else
          NotifyOfPropertyChange(() => Dir7);
      }
    }

    private bool _dir8;

    public bool Dir8
    {
      get { return _dir8; }
      set
      {
        if (value.Equals(_dir8))
          return;
        if (_singleFlagActive)
          SetAll(false);
        _dir8 = value;
        if (_singleFlagActive)
          NotifyAllChanged();
        else
          NotifyOfPropertyChange(() => Dir8);
      }
    }

    private bool _dir9;

    public bool Dir9
    {
      get { return _dir9; }
      set
      {
        if (value.Equals(_dir9))
          return;
        if (_singleFlagActive)
          SetAll(false);
        _dir9 = value;
        if (_singleFlagActive)
          NotifyAllChanged();
        else
          NotifyOfPropertyChange(() => Dir9);
      }
    }

    private bool _dir10;

    public bool Dir10
    {
      get { return _dir10; }
      set
      {
        if (value.Equals(_dir10))
          return;
        if (_singleFlagActive)
          SetAll(false);
        _dir10 = value;
        if (_singleFlagActive)
          NotifyAllChanged();
        else
          NotifyOfPropertyChange(() => Dir10);
      }
    }

    private bool _dir11;

    public bool Dir11
    {
      get { return _dir11; }
      set
      {
        if (value.Equals(_dir11))
          return;
        if (_singleFlagActive)
          SetAll(false);
        _dir11 = value;
        if (_singleFlagActive)
          NotifyAllChanged();
        else
          NotifyOfPropertyChange(() => Dir11);
      }
    }

    private bool _dir12;

    public bool Dir12
    {
      get { return _dir12; }
      set
      {
        if (value.Equals(_dir12))
          return;
        if (_singleFlagActive)
          SetAll(false);
        _dir12 = value;
        if (_singleFlagActive)
          NotifyAllChanged();
        else
          NotifyOfPropertyChange(() => Dir12);
      }
    }

    private bool _dir13;

    public bool Dir13
    {
      get { return _dir13; }
      set
      {
        if (value.Equals(_dir13))
          return;
        if (_singleFlagActive)
          SetAll(false);
        _dir13 = value;
        if (_singleFlagActive)
          NotifyAllChanged();
        else
          NotifyOfPropertyChange(() => Dir13);
      }
    }

    private bool _dir14;

    public bool Dir14
    {
      get { return _dir14; }
      set
      {
        if (value.Equals(_dir14))
          return;
        if (_singleFlagActive)
          SetAll(false);
        _dir14 = value;
        if (_singleFlagActive)
          NotifyAllChanged();
        else
          NotifyOfPropertyChange(() => Dir14);
      }
    }

    private bool _dir15;

    public bool Dir15
    {
      get { return _dir15; }
      set
      {
        if (value.Equals(_dir15))
          return;
        if (_singleFlagActive)
          SetAll(false);
        _dir15 = value;
        if (_singleFlagActive)
          NotifyAllChanged();
        else
          NotifyOfPropertyChange(() => Dir15);
      }
    }

    /// <summary>
    /// Goes through the property setter rather than the field, so exclusivity and notifications
    /// apply as if the view had written the value. Example: Set(5, true) runs the Dir5 setter.
    /// </summary>
    public void Set(int direction,bool b)
    {
      // Only 0 through 15 match a case; any other number, negative or larger, falls through with
      // no change and no error.
      switch (direction)
      {
        case 0:
          Dir0 = b;
          break;
        case 1:
          Dir1 = b;
          break;
        case 2:
          Dir2 = b;
          break;
        case 3:
          Dir3 = b;
          break;
        case 4:
          Dir4 = b;
          break;
        case 5:
          Dir5 = b;
          break;
        case 6:
          Dir6 = b;
          break;
        case 7:
          Dir7 = b;
          break;
        case 8:
          Dir8 = b;
          break;
        case 9:
          Dir9 = b;
          break;
        case 10:
          Dir10 = b;
          break;
        case 11:
          Dir11 = b;
          break;
        case 12:
          Dir12 = b;
          break;
        case 13:
          Dir13 = b;
          break;
        case 14:
          Dir14 = b;
          break;
        case 15:
          Dir15 = b;
          break;
      }
    }
  }
}

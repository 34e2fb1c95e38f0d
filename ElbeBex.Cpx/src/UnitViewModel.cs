/*
 * Represents one device in a kit: its Vid, optional flag and chosen direction. The choice lives in
 * a private single-choice DirectionViewModel and is mirrored into the shared common one, where the
 * unit's direction stays false while claimed; SerializeTo copies this state into a ComplexItem.
 */
using Caliburn.Micro;
using ElbeBex.UrbNet;

namespace ElbeBex.Cpx
{
  public class UnitViewModel : Screen
  {
    public DirectionViewModel CommonDirection { get; set; }
    public DirectionViewModel LocalDirections { get; set; }
    private bool _isOptional;
    public bool IsOptional
    {
      get { return _isOptional; }
      set
      {
        if (value.Equals(_isOptional)) return;
        _isOptional = value;
        NotifyOfPropertyChange(() => IsOptional);
      }
    }
    private int _lastDirection;
    public int Direction { get { return _lastDirection; } }
    public void CheckDirection(int dir)
    {
      // Release comes before claim: when dir equals the current direction, this order leaves it
      // false in the common set.
      CommonDirection.Set(_lastDirection, true);
      CommonDirection.Set(dir, false);
      LocalDirections.Set(dir, true);
      _lastDirection = dir;
    }
    private readonly int _vid;
    public UnitViewModel(ComplexItem complexItem, DirectionViewModel commonDirection)
    {
      _vid = complexItem.Vid;
      LocalDirections = new DirectionViewModel(true);
      CommonDirection = commonDirection;
      _lastDirection = complexItem.Direction;
      LocalDirections.Set(_lastDirection, true);
      CommonDirection.Set(_lastDirection, false);
      IsOptional = complexItem.Optional;
    }

    public void SerializeTo(ComplexItem newItem)
    {
      newItem.Vid = _vid;
      newItem.Direction = _lastDirection;
      newItem.Optional = IsOptional;
    }
  }
}

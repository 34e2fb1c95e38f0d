/*
 * Holds the editable settings of one direction-finder channel for a Caliburn.Micro view and tracks
 * whether the user has edited them. Update copies a RdfConfigChannel in without marking anything
 * as changed, the view edits the bound properties, and Fill copies the current values back into a
 * RdfConfigChannel. Each setter returns early on an unchanged value, so assigning the same value
 * raises no notification and sets no flag. A true HasChanges is also pushed to a parent
 * RdfConfigViewModel, so edits on any channel mark the whole configuration as changed.
 */
namespace ElbeBex.Rdf
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Caliburn.Micro;

  public class RdfChannelConfigViewModel : Screen
  {
    private int _freq;

    private int _channelNumber;

    private int _powerLevel;

    private double _correctNorth;

    /// <summary>
    /// While true, the setters still store the value and notify the view, but they skip setting
    /// HasChanges; only Update sets it.
    /// </summary>
    private bool _internalUpdate;

    private bool _isNew;

    private bool _hasChanges;

    private KeyValuePair<string, System.Windows.Media.Brush> _selectedBrush;

    public RdfChannelConfigViewModel()
    {
      // This goes through the setter while _internalUpdate is false, so a new instance starts with
      // HasChanges already true; Parent is still null here, so nothing is propagated yet.
      Freq = 110000000;

      // Update looks up SelectedBrush in this list by key, so a key missing from it cannot be
      // selected.
      AvalableColors = RdfAppConfig.AvalableBrushes;
    }

    public int Freq
    {
      get { return _freq; }
      set
      {
        if (value == _freq) return;
        _freq = value;

        if (!_internalUpdate)
          HasChanges = true;

        NotifyOfPropertyChange(() => Freq);
      }
    }

    public KeyValuePair<string, System.Windows.Media.Brush>[] AvalableColors { get; private set; }

    public KeyValuePair<string, System.Windows.Media.Brush> SelectedBrush
    {
      get { return _selectedBrush; }
      set
      {
        // KeyValuePair has no Equals override, so the pairs are compared field by field: a pair
        // with the same key but a different brush still counts as a change.
        if (Equals(value, _selectedBrush)) return;
        _selectedBrush = value;

        if (!_internalUpdate)
          HasChanges = true;

        NotifyOfPropertyChange(() => SelectedBrush);
      }
    }

    public int ChannelNumber
    {
      get { return _channelNumber; }
      set
      {
        if (value == _channelNumber) return;
        _channelNumber = value;

        if (!_internalUpdate)
          HasChanges = true;

        NotifyOfPropertyChange(() => ChannelNumber);
      }
    }

    public int PowerLevel
    {
      get { return _powerLevel; }
      set
      {
        if (value == _powerLevel) return;
        _powerLevel = value;

        if (!_internalUpdate)
          HasChanges = true;

        NotifyOfPropertyChange(() => PowerLevel);
      }
    }

    public double CorrectNorth
    {
      get { return _correctNorth; }
      set
      {
        // double.Equals treats NaN as equal to NaN, so assigning NaN twice notifies only once.
        if (value.Equals(_correctNorth))
          return;
        _correctNorth = value;

        if (!_internalUpdate)
          HasChanges = true;

        NotifyOfPropertyChange(() => CorrectNorth);
      }
    }

    public bool HasChanges
    {
      get { return _hasChanges; }
      set
      {
        if (value.Equals(_hasChanges))
          return;
        _hasChanges = value;

        // Only a true value is propagated; clearing this flag leaves the parent's flag as it is.
        if (_hasChanges && Parent != null && Parent is RdfConfigViewModel)
          ((RdfConfigViewModel)Parent).HasChanges = true;

        NotifyOfPropertyChange(() => HasChanges);
      }
    }

    public bool IsNew
    {
      get { return _isNew; }
      set
      {
        if (value.Equals(_isNew))
          return;
        _isNew = value;
        NotifyOfPropertyChange(() => IsNew);
      }
    }

    public void Update(RdfConfigChannel rdfConfigChannel)
    {
      // Every assignment below uses the public setters so the view is notified, but the flag keeps
      // them from being recorded as user edits.
      _internalUpdate = true;
      ChannelNumber = rdfConfigChannel.ChannelNumber;
      PowerLevel = rdfConfigChannel.Bound;
      CorrectNorth = rdfConfigChannel.CorrectionToTheNorth;
      Freq = rdfConfigChannel.Frequency;
      // If no colour has this key, FirstOrDefault yields the default pair with a null key and a
      // null brush.
      SelectedBrush = AvalableColors.FirstOrDefault(d => d.Key == rdfConfigChannel.ChannelBrushKey);
      // HasChanges is not reset, so a flag that was already true stays true after loading.
      _internalUpdate = false;
    }

    public void Fill(RdfConfigChannel newItem)
    {
      // The mapping mirrors Update: PowerLevel goes to Bound and Freq goes to Frequency.
      newItem.Bound = PowerLevel;
      newItem.Frequency = Freq;
      newItem.CorrectionToTheNorth = CorrectNorth;
      newItem.ChannelNumber = ChannelNumber;
      // When no colour was matched, this writes a null key.
      newItem.ChannelBrushKey = SelectedBrush.Key;
    }
  }
}

/*
 * Presents the two receiver kits, Rx1 and Rx2, as grid rows with a fixed set of columns. Those
 * columns are a refresh indicator, the kit name, a control checkbox, then limited-value efficiency
 * and delay columns. The view model starts busy and is cleared by the first successful runtime
 * read. A sampler repeatedly calls UpdateColumnsDisplayNamesAndVisibility, which relabels and
 * shows or hides the efficiency and delay columns from Rx1's runtime data. Load hides those
 * columns again, and Apply and Rollback are forwarded to the device configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using Net.Services;
using Net.Services.Beacons;
using Net.Services.CDMEv21;
using Net.Services.CfgDmeV21;
using Net.Services.Trace;
using ElbeBex.Core;
using ElbeBex.Core.Profiles;
using ElbeBex.RcuV2.Annotations;

namespace ElbeBex.RcuV2
{
  public class DmeV21ReceiverViewModel : ExtendedGridWithLimitedValuesViewModel<IReadOnlyList<ReceiverSensStat>, IReadOnlyList<CDMEv21ReceiverSens>>
  {
    #region Fields

    [NotNull]
    private readonly IDmeV2M1 _dme;

    [NotNull]
    private readonly IMapService _map;

    [NotNull]
    private readonly IAuthService _authService;

    /// <summary>
    /// Filled inside the UI-thread action in the constructor; Load and the column update index into
    /// these arrays, so they assume that action has run.
    /// </summary>
    private LimitedValueColumn[] _eff;
    private LimitedValueColumn[] _level;
    private CallbackSampler<Unit> _columnUpdater;
    private IProfile _profile;

    #endregion

    #region .ctor

    public DmeV21ReceiverViewModel([NotNull]IDmeV2M1 dme, [NotNull]IMapService map, [NotNull]IAuthService authService, TormenoTracer trace)
      : base("DmeV21ReceiverViewModel")
    {
      if (dme == null)
        throw new ArgumentNullException("dme");
      
      if (map == null)
        throw new ArgumentNullException("map");

      if (authService == null)
        throw new ArgumentNullException("authService");
      
      _dme = dme;
      _map = map;
      _authService = authService;

      DisplayName = RS.DmeV21ReceiverViewModel_DmeV21ReceiverViewModel_DisplayName;

      // Stays busy until UpdateColumnsDisplayNamesAndVisibility gets a runtime reply without
      // throwing.
      SetBusy(RS.DmeV21ReceiverViewModel_DmeV21ReceiverViewModel_UnavalableCaption, RS.DmeV21ReceiverViewModel_DmeV21ReceiverViewModel_UnavalableMsg);

      Execute.OnUIThread(
        () =>
          {
            Columns.AddRange(new ExtendedGridColumn[]
              {
                new RefreshIndicatorColumn{DisplayName = RS.ExtendedGridColumn_RefreshIndicator},
                new DisplayNameColumn{DisplayName = RS.DmeV21ReceiverViewModel_DmeV21ReceiverViewModel_Kit},
                new CheckBoxColumn(0){DisplayName = RS.ExtendedGridColumn_Control},
              });

            // Column index is the enum position plus one, so with three efficiency values the
            // columns get indices 1, 2 and 3.
            _eff = Enum.GetValues(typeof(DmeV21RecieverEfficiencyParam)).Cast<DmeV21RecieverEfficiencyParam>().Select((v, i) =>
              new LimitedValueColumn(i + 1)
                {
                  DisplayName = "",
                  FormatString = v.GetFormatString(),
                  IsAvailable = false
                }).ToArray();

            Columns.AddRange(_eff);

            // Delay columns continue after the efficiency ones: with three efficiency values,
            // delay position 0 gets index 4.
            _level = Enum.GetValues(typeof(DmeV21RecieverDelayParam)).Cast<DmeV21RecieverDelayParam>().Select((v, i) =>
              new LimitedValueColumn(i + 1 + _eff.Length)
                {
                  DisplayName = "",
                  FormatString = v.GetFormatString(),
                  IsAvailable = false
                }).ToArray();

            Columns.AddRange(_level);
          });

      Items.Add(new DmeV21ReceiverRow(DmeV21KitEnum.Rx1, _dme, _map, _authService, trace));
      Items.Add(new DmeV21ReceiverRow(DmeV21KitEnum.Rx2, _dme, _map, _authService, trace));

      // Repeats the column update with the 1 and 3 second intervals; the subscription ends when
      // CloseWindowCancel is cancelled.
      _columnUpdater = new CallbackSampler<Unit>(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(3), UpdateColumnsDisplayNamesAndVisibility);
      _columnUpdater.Subscribe(_ => { }, _=>{ }, CloseWindowCancel.Token );
    }

    #endregion

    protected override async Task RollbackSettings()
    {
      await _dme.Cfg.Rollback();
    }

    protected override async Task ApplySettings()
    {
      await _dme.Cfg.Apply();
    }

    public override void Load(IProfile profile)
    {
      // _profile is stored but not read anywhere in this class.
      _profile = profile;

      base.Load(profile);

      Execute.OnUIThread(
        () =>
          {
            // Enum integer values are used as array indices, which works only while the values run
            // 0..n-1 in declaration order, matching how the arrays were built.
            foreach (var d in Enum.GetValues(typeof(DmeV21RecieverEfficiencyParam)).Cast<int>())
            {
              _eff[d].IsAvailable = false;
            }

            foreach (var d in Enum.GetValues(typeof(DmeV21RecieverDelayParam)).Cast<int>())
            {
              _level[d].IsAvailable = false;
            }
          });
    }

    private async Task<Unit> UpdateColumnsDisplayNamesAndVisibility()
    {
      // Any exception, from the device read or from indexing, is swallowed; columns keep their
      // previous labels and the view may stay busy.
      try
      {
        // Only Rx1 is queried, and its data drives the columns for both rows;
        // ConfigureAwait(false) means the rest may run off the UI thread, hence the explicit
        // UI-thread calls below.
        var val = await _dme.GetRecieverRtt(DmeV21KitEnum.Rx1).ConfigureAwait(false);
        
        SetNotBusy();

        await Execute.OnUIThreadAsync(
        () =>
        {
          foreach (var d in Enum.GetValues(typeof(DmeV21RecieverEfficiencyParam)).Cast<int>())
          {
            // Each header shows the entry's AttenFactor, and the column is available only when
            // that entry's Show is ShowValueEnum.Show.
            _eff[d].DisplayName = String.Format(RS.DmeV21ReceiverViewModel_InternalInit_Eff, val[d].AttenFactor);
            _eff[d].IsAvailable = val[d].Show == ShowValueEnum.Show;
          }
        }).ConfigureAwait(false);

        await Execute.OnUIThreadAsync(
          () =>
          {
            foreach (var d in Enum.GetValues(typeof(DmeV21RecieverDelayParam)).Cast<int>())
            {
              // The delay loop also reads val from index 0 using the delay enum values.
              _level[d].DisplayName = String.Format(RS.DmeV21ReceiverViewModel_InternalInit_Delay, val[d].AttenFactor);
              _level[d].IsAvailable = val[d].Show == ShowValueEnum.Show;
            }
          }).ConfigureAwait(false);

      }
      catch (Exception)
      {
      }
      return Unit.Default;
    }

    protected override Task InternalInit()
    {
      // Initialisation runs the same update once, so headers can be set before the sampler fires.
      return UpdateColumnsDisplayNamesAndVisibility();
    }

    public override void Dispose()
    {
      // Stops the sampler before base disposal; the null-conditional covers a constructor that
      // failed before it was created.
      _columnUpdater?.Dispose();

      base.Dispose();
    }
  }
}

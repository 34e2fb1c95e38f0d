/*
 * Editable gain cell for one transmit channel and one gain parameter. It shows the averaged power
 * statistic for that parameter and edits the integer gain stored in the channel configuration. A
 * write reads the channel configuration, replaces the gain, writes the configuration back and
 * optionally applies it, then returns the gain from the written object. For automatic gain runs,
 * WaitUntilLevelUpdate polls the localizer's averaged-statistics count until it grows or a
 * configured delay passes. GetViewValue reads fresh statistics from the active monitoring device.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Net.Services.Beacons;
using Net.Services.Drivers.CfgLocV2;
using Net.Services.Drivers.MonDevILSv3;
using NLog;
using ElbeBex.Core;
using ElbeBex.RcuV2.Annotations;
using ElbeBex.View;

namespace ElbeBex.RcuV2
{
    public class LocTransmitGainCell : GainGridCell<SNarrPlusWideFullStat, MonDevILSv3SChannelConfigurationFullNarrAndWideLoc>
    {
        private readonly ILocalizerV2 _localizer;
        private readonly ChannelNumberEnum _channel;
        private readonly LocTransmitChannelParamGain _param;
        private readonly IAuthService _authService;
        private readonly Net.Services.IMapService _map;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();


        public LocTransmitGainCell([NotNull] ILocalizerV2 localizer, ChannelNumberEnum channel, LocTransmitChannelParamGain param, [NotNull] IAuthService authService, [NotNull] Net.Services.IMapService map)
        {
            if (localizer == null)
                throw new ArgumentNullException(nameof(localizer));
            if (authService == null)
                throw new ArgumentNullException(nameof(authService));
            if (map == null)
                throw new ArgumentNullException(nameof(map));
            if (!Enum.IsDefined(typeof(ChannelNumberEnum), channel))
                throw new InvalidEnumArgumentException(nameof(channel), (int)channel, typeof(ChannelNumberEnum));
            if (!Enum.IsDefined(typeof(LocTransmitChannelParamGain), param))
                throw new InvalidEnumArgumentException(nameof(param), (int)param, typeof(LocTransmitChannelParamGain));

            DisplayName = $"{channel.GetDisplayName()}, {param.GetDisplayName()}";
            _localizer = localizer;
            _channel = channel;
            _param = param;           
            _authService = authService;
            _map = map;
        }


        public override string AutoConfigGroup
        {
            // The "G" format yields the enum member name, so all gain cells of one channel share
            // one auto-config group.
            get { return _channel.ToString("G"); }
        }

        protected override double? InternalSelectViewedValue(SNarrPlusWideFullStat dataValue)
        {
            return dataValue.GetPowerStatistic(_param).Avg;
        }

        protected override decimal? InternalSelectEditedValue(MonDevILSv3SChannelConfigurationFullNarrAndWideLoc dataValue)
        {
            // The stored gain is an integer and is widened to decimal for the editor.
            return (decimal)dataValue.GetGainConfiguration(_param);
        }

        protected override void InternalLogErrorCommitChanges(decimal editedValue, Exception ex)
        {
            _logger.Error(ex, "Error to edit complex {0}({1}) configuration '{2}' '{3}' by {4}",
                _localizer.DevicePath, _map.GetDevice(_localizer.DevicePath)?.DisplayName, _channel, _param, _authService.CurrentUser?.UserName);                
        }

        protected override async Task<decimal> InternalWriteAndReadValue(decimal editedValue, bool withApply)
        {
            MonDevILSv3SChannelConfigurationFullNarrAndWideLoc value = await _localizer.GetConfiguration(_channel).ConfigureAwait(false);
            // The long cast truncates toward zero, so an edited value of 12.7 is stored as 12.
            value.SetGainConfiguration(_param, (long)editedValue);
            await _localizer.SetConfiguration(_channel, value).ConfigureAwait(false);

            if (withApply)            
                await _localizer.Cfg.Apply();

            // The value returned is read from the object just written, so the caller sees the
            // truncated integer rather than the typed decimal.
            return (decimal)value.GetGainConfiguration(_param);
        }

        protected override void InternalLogSuccessCommitChanges(decimal editedValue)
        {
            _logger.Info($"User '{_authService.CurrentUser?.UserName}' edit complex {_localizer.DevicePath}({_map.GetDevice(_localizer.DevicePath)?.DisplayName}) configuration '{_channel}' '{_param}'. New value: {editedValue} ");
        }
        
        protected override async Task<bool> WaitUntilLevelUpdate(GainConfigParams config, CancellationToken cancelToken)
        {
            var start = DateTime.Now;
            // The averaged-statistics count before polling is the baseline. Any later count above
            // it means new statistics arrived after the write.
            var beginStatCount = await _localizer.GetCountAvg(_channel, 3);            

            // The loop measures wall-clock time and pauses 500 ms between tries. For example, a 5
            // s MaxDelayAfterUdpate allows about ten reads before false is returned.
            while (DateTime.Now - start < config.MaxDelayAfterUdpate)
            {
                try
                {
                    if (cancelToken.IsCancellationRequested)
                        return false;

                    var currentStatCount = await _localizer.GetCountAvg(_channel, 3);
                    if (beginStatCount < currentStatCount)
                        return true;

                    Console.WriteLine($"{DisplayName} = {currentStatCount}");
                }
                catch (Exception){ }
                
                // The delay honours the token, so cancellation can also end the wait here rather
                // than only at the check at the top of the loop.
                await Task.Delay(500, cancelToken);
            }
            return false;
        }

        protected override async Task<double?> GetViewValue()
        {
            // With no active monitoring device there is nothing to read, so null is returned
            // without a query.
            if (_localizer.MonDev.Active == null)
                return null;

            var data = await _localizer.MonDev.Active.ChannelStatFullLoc(_channel);
            return data.GetPowerStatistic(_param).Avg;
        }
    }
}

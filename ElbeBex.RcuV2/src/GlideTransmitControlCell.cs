/*
 * Check box cell that turns alarm control on or off for every limit parameter of one glide
 * transmit channel at once. When the user changes the box, the base cell awaits
 * InternalCommitChanges and then calls the success or error override; on configuration updates
 * outside editing it also asks for a fresh tooltip. A commit reads the channel configuration, sets
 * each parameter's alarm flag, writes the configuration back and applies it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using Net.Services.Beacons;
using Net.Services.Drivers.CfgGlideV2;
using Net.Services.Drivers.MonDevILSv3;
using NLog;
using ElbeBex.Core;
using ElbeBex.RcuV2.Annotations;
using ElbeBex.View;

namespace ElbeBex.RcuV2
{
    public class GlideTransmitControlCell : CheckBoxGridCell<SNarrPlusWideSimpleStat, MonDevILSv3SChannelConfigurationBasicNarrAndWideGlide>
    {
        /// <summary>
        /// Device whose configuration for _channel is read, written and applied on each commit.
        /// </summary>
        private readonly IGlideV2 _glide;
        private readonly GlideTransmitChannelEnum _channel;        
        private readonly IAuthService _authService;
        private readonly Net.Services.IMapService _map;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();        


        public GlideTransmitControlCell([NotNull] IGlideV2 glide, GlideTransmitChannelEnum channel, [NotNull] IAuthService authService, [NotNull] Net.Services.IMapService map)
        {
            if (glide == null)
                throw new ArgumentNullException(nameof(glide));
            if (authService == null)
                throw new ArgumentNullException(nameof(authService));
            if (map == null)
                throw new ArgumentNullException(nameof(map));
            if (!Enum.IsDefined(typeof(GlideTransmitChannelEnum), channel))
                throw new InvalidEnumArgumentException(nameof(channel), (int)channel, typeof(GlideTransmitChannelEnum));

            _glide = glide;
            _channel = channel;            
            _authService = authService;
            _map = map;
        }

        protected override string InternalGetTooltip(Sample<MonDevILSv3SChannelConfigurationBasicNarrAndWideGlide> data)
        {            
            // The base Update sets IsEnabled to false for an error sample before asking for the
            // tooltip, so this check also keeps the code below from reading the value of a failed
            // sample.
            if (!IsEnabled)            
                return RS.CheckBoxGridCell_ControlUnknown;                       

            if (Value == true)
                return RS.CheckBoxGridCell_ControlEnableAll;
            else if (Value == false)
                return RS.CheckBoxGridCell_ControlDisableAll;                        
            else
            {
                // Undetermined state: lists each parameter whose alarm is enabled in the sample,
                // e.g. if only two parameters have it on, their two display names joined by a
                // comma fill the format.
                var enabledParams = Enum.GetValues(typeof(GlideTransmitLimitParamEnum)).Cast<GlideTransmitLimitParamEnum>().Where(c => data.Value.GetConfiguration(c).AlarmEnable == MonDevILSv3AlarmEnabledEnum.Enabled);
                return string.Format(RS.CheckBoxGridCell_ControlsParts, string.Join(", ", enabledParams.Select(c => c.GetDisplayName())));
            }
        }
        
        protected override void InternalLogErrorCommitChanges(bool? value, Exception exception)
        {
            _logger.Error(exception, "Error to edit complex {0}({1}) configuration '{2}' by {3}",
                _glide.DevicePath, _map.GetDevice(_glide.DevicePath)?.DisplayName, _channel, _authService.CurrentUser?.UserName);

            // Besides the log entry, the failure is shown to the user in an error window naming
            // the channel.
            WindowsManagerExtentions.ShowError(IoC.Get<IWindowManager>(),
                      RS.ControlStateCellViewModel_CommitChanges_ErrorCaption,
                      string.Format(RS.ControlStateCellViewModel_CommitChanges_Error, _channel.GetDisplayName()), exception);
        }
        
        protected override void InternalLogSuccessCommitChanges(bool? value)
        {
            _logger.Info("User '{0}' edit complex {1}({2}) configuration '{3}'  New value: {4} ", _authService.CurrentUser?.UserName, _glide.DevicePath,
                _map.GetDevice(_glide.DevicePath)?.DisplayName, _channel, value);
        }

        protected override async Task InternalCommitChanges(bool? value)
        {
            // An undetermined value writes nothing, and the base cell still reports it through the
            // success override.
            if (value == null)
                return;

            var newValue = value.Value ? MonDevILSv3AlarmEnabledEnum.Enabled : MonDevILSv3AlarmEnabledEnum.Disabled;

            var data = await _glide.GetConfiguration(_channel).ConfigureAwait(false);
            // The same flag goes to every value of GlideTransmitLimitParamEnum, so a partial state
            // cannot be written from here.
            Enum.GetValues(typeof(GlideTransmitLimitParamEnum))
                .Cast<GlideTransmitLimitParamEnum>().ForEach(c => data.GetConfiguration(c).AlarmEnable = newValue);

            await _glide.SetConfiguration(_channel, data).ConfigureAwait(false);
            // Apply is awaited only after SetConfiguration has finished, keeping the write before
            // the apply.
            await _glide.Cfg.Apply();
        }
    }
}

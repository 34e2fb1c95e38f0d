/*
 * Ties one checkbox to the alarm-enable flag of every receiver efficiency and delay parameter of
 * one kit, and writes the change to the device at once. The tooltip is built from IsEnabled and
 * the checkbox Value. A commit reads the kit's whole receiver configuration, changes only the
 * AlarmEnable fields, writes the list back and then applies the device configuration, in that
 * order. Two logging overrides report success or failure with the device path, its map display
 * name, the channel and the current user, and a failure also opens an error dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Controls;
using Caliburn.Micro;
using CommonKit;
using ElbeBex.RcuV2.Annotations;
using ElbeBex.Core;
using Net.Services;
using Net.Services.Beacons;
using Net.Services.CDMEv21;
using Net.Services.CfgDmeV21;
using Net.Services.Trace;
using NLog;
using ElbeBex.View;

namespace ElbeBex.RcuV2
{
    /// <summary>
    /// Управление запуском контроля приемника ответчика. Запись конфигурации происходит сразу же
    /// </summary>
    public class DmeV21ReceiverControlCell : CheckBoxGridCell<IReadOnlyList<ReceiverSensStat>, IReadOnlyList<CDMEv21ReceiverSens>>
    {
        /// <summary>
        /// Device whose receiver configuration is read and written; its DevicePath also keys the
        /// map lookup used in log messages.
        /// </summary>
        private readonly IDmeV2M1 _dme;
        /// <summary>
        /// Kit whose receiver configuration this cell switches; it selects the configuration in
        /// every helper call.
        /// </summary>
        private readonly DmeV21KitEnum _channel;
        private readonly IAuthService _authService;
        private readonly IMapService _map;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public DmeV21ReceiverControlCell(
            [NotNull] IDmeV2M1 dme,
            DmeV21KitEnum channel,
            [NotNull] IAuthService authService,
            [NotNull] IMapService map)
        {
            // Every reference argument is checked up front, so the methods below can use the
            // fields without null checks.
            if (dme == null) throw new ArgumentNullException("dme");
            if (authService == null) throw new ArgumentNullException("authService");
            if (map == null) throw new ArgumentNullException("map");

            // Rejects an integer cast to DmeV21KitEnum that names no member, because the value is
            // later used to select a configuration.
            if (!Enum.IsDefined(typeof(DmeV21KitEnum), channel))
                throw new InvalidEnumArgumentException("channel", (int)channel, typeof(DmeV21KitEnum));
          
            _dme = dme;
            _channel = channel;
            _authService = authService;
            _map = map;
        }

        #region Overrides of CheckBoxGridCell<IReadOnlyList<ReceiverSensStat>,IReadOnlyList<CDMEv21ReceiverSens>>

        /// <summary>
        /// Сгенерировать описание для отображения в UI
        /// </summary>
        protected override string InternalGetTooltip(Sample<IReadOnlyList<CDMEv21ReceiverSens>> data)
        {
            // A disabled cell reports the unknown state before Value is looked at. After that,
            // true and false mean all alarms on or all off, and null falls through to the
            // partial-control text.
            if (!IsEnabled)
                return RS.CheckBoxGridCell_ControlUnknown;

            if (Value == true)
                return RS.CheckBoxGridCell_ControlEnableAll;

            if (Value == false)
                return RS.CheckBoxGridCell_ControlDisableAll;

            return RS.DmeV21ReceiverControlCell_InternalGetTooltip_PartialControl;
        }

        /// <summary>
        /// Лог ошибки записи конфигурации
        /// </summary>
        protected override void InternalLogErrorCommitChanges(bool? value, Exception exception)
        {
            // The ?. operators make a path missing from the map, or no logged-in user, give a null
            // argument instead of throwing inside the error handler.
            _logger.Error(exception, "Error to edit complex {0}({1}) configuration '{2}' by {3}",
                _dme.DevicePath,
                _map.GetDevice(_dme.DevicePath)?.DisplayName,
                _channel,
                _authService.CurrentUser?.UserName);

            // Besides the log entry, an error dialog is shown through the IoC-resolved window
            // manager, with the kit's display name in the message and the exception attached.
            WindowsManagerExtentions.ShowError(IoC.Get<IWindowManager>(),
                                                 RS.ControlStateCellViewModel_CommitChanges_ErrorCaption,
                                                 string.Format(RS.ControlStateCellViewModel_CommitChanges_Error,
                                                               DmeV2M1Helper.GetDisplayName(_channel)),
                                                 exception);
        }
        /// <summary>
        /// Лог успешной записи конфигурации
        /// </summary>
        protected override void InternalLogSuccessCommitChanges(bool? value)
        {
            // Logs the committed value, true or false, since the null case never reaches a write.
            _logger.Info(
                 "User '{0}' edit complex {1}({2}) configuration '{3}'  New value: {4} ",
                 _authService.CurrentUser?.UserName,
                 _dme.DevicePath,
                 _map.GetDevice(_dme.DevicePath)?.DisplayName,
                 _channel, value);
        }

        /// <summary>
        /// Специфическая логика записи конфигурации
        /// </summary>
        protected override async Task InternalCommitChanges(bool? value)
        {
            // An indeterminate checkbox writes nothing, so a mixed set of alarm flags on the
            // device stays as it is.
            if (value == null)
            {
                return;
            }

            // true maps to Enabled and false to Disabled; this single value is applied to every
            // parameter below.
            var newValue = value.Value
                ? CDMEv21AlarmEnabledEnum.Enabled
                : CDMEv21AlarmEnabledEnum.Disabled;

            // The whole configuration is read first, so the later write carries every other
            // setting as read and only the alarm flags differ.
            var data = await DmeV2M1Helper.GetReceiverConfiguration(_dme, _channel).ConfigureAwait(false);

            // Walks every member of the efficiency parameter enum and sets the alarm flag on the
            // item GetConfiguration returns for it.
            Enum.GetValues(typeof(DmeV21RecieverEfficiencyParam)).Cast<DmeV21RecieverEfficiencyParam>().ForEach(
                c =>
                {
                    DmeV2M1Helper.GetConfiguration(data, c).AlarmEnable = newValue;
                });

            // Same for every delay parameter, so both groups end up with one shared flag.
            Enum.GetValues(typeof(DmeV21RecieverDelayParam)).Cast<DmeV21RecieverDelayParam>().ForEach(
             c =>
             {
                 DmeV2M1Helper.GetConfiguration(data, c).AlarmEnable = newValue;
             });
            // Apply runs only after SetReceiverConfiguration has finished, so it follows the
            // written list.
            await DmeV2M1Helper.SetReceiverConfiguration(_dme, _channel, data).ConfigureAwait(false);
            await _dme.Cfg.Apply();
        }
        #endregion
    }
}

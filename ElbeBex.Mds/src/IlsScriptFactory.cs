/*
 * Builds the whole set of ILS check scripts once, in the constructor, and hands it out through
 * GetScripts. A counter starting at 1 gives each script its sequence number, and scripts are added
 * to the list in that same order. Dependencies are wired as the scripts are created: a three-step
 * SPM chain, a shared list of three channel scripts used by most later checks, and a pair of
 * control scripts that nine further checks depend on.
 */
using System.Collections.Generic;
using CommonKit;
using Tormeno.Net.Desc;
using ElbeBex.Mds.Drivers;

namespace ElbeBex.Mds
{
    /// <summary>
    /// Фабрика сценариев проверки ИЛС
    /// </summary>
    public class IlsScriptFactory : IScriptFactory
    {
        /// <summary>
        /// Holds every script in creation order, which is also sequence-number order.
        /// </summary>
        private readonly List<IScript> _scripts;
        private readonly IAscdComplexService _service;

        public IlsScriptFactory(IAscdComplexService service, iDeviceLibrary lib, ProgressCallback logCallback = null)
        {
            _service = service;
            _scripts = new List<IScript>();
            // One list object that is passed to many constructors while it is still being filled.
            // When the constructor ends it holds exactly three entries: outputChannels,
            // checkingInputKitAssign and checkingInputChannelsIls.
            var channelScripts = new List<IScript>();
            // Read and then incremented for each script, so the 36 scripts get numbers 1 to 36 in
            // the order they appear here.
            var sn = 1;

            // These three get no dependencies through the constructor; the chain between them is
            // set on the Dependencies property just below.
            var checkingSpm = new CheckingSpm(service, lib, sn++); _scripts.Add(checkingSpm);
            var checkingSpmLow = new CheckingSpmLow(service, lib, sn++); _scripts.Add(checkingSpmLow);
            var checkingSpmHigh = new CheckingSpmHigh(service, lib, sn++); _scripts.Add(checkingSpmHigh);
            // Each SPM check depends on the one before it, which runs first.
            checkingSpmLow.Dependencies = new[] {checkingSpm};
            checkingSpmHigh.Dependencies = new[] {checkingSpmLow};

            // Each of these three receives channelScripts before adding itself to it, so
            // OutputChannelsIls gets the list while it is still empty, and the next two get it
            // with one and two entries.
            var outputChannels = new OutputChannelsIls(service, lib, sn++, channelScripts); channelScripts.Add(outputChannels); _scripts.Add(outputChannels);
            var checkingInputKitAssign = new CheckingInputKitAssignIls(service, lib, sn++, channelScripts); channelScripts.Add(checkingInputKitAssign); _scripts.Add(checkingInputKitAssign);
            var checkingInputChannelsIls = new CheckingInputChannelsIls(service, lib, sn++, channelScripts); channelScripts.Add(checkingInputChannelsIls); _scripts.Add(checkingInputChannelsIls);
            // From here on, scripts that take channelScripts are not added to it, so the list
            // stays at its three entries.
            var checkingWordFrequencyIls = new ChekingWordFrequencyIls(service, lib, sn++, channelScripts); _scripts.Add(checkingWordFrequencyIls);
            var checkingWordCorrectnessIls = new ChekingWordCorrectnessIls(service, lib, sn++, channelScripts); _scripts.Add(checkingWordCorrectnessIls);
            var checkingInvalidSourceIdBanIlsScript = new CheckingInvalidSourceIdBanIls(service, lib, sn++, channelScripts); _scripts.Add(checkingInvalidSourceIdBanIlsScript);

            // Depends only on outputChannels, not on the full channel list.
            var checkingInputControlIls = new CheckingInputControlIls(service, lib, sn++, new[] { outputChannels } ); _scripts.Add(checkingInputControlIls);
            // Scripts 10 and 11: the two dependencies of the nine control checks that follow.
            var checkingSsmControl = new CheckingSsmControl(service, lib, sn++, channelScripts); _scripts.Add(checkingSsmControl);

            // Scripts 12 to 20 each get their own new array holding checkingInputControlIls and
            // checkingSsmControl.
            var checkingDiscreteOutputsIlsControl = new CheckingDiscreteOutputsIlsControl(service, lib, sn++, new IScript[] { checkingInputControlIls, checkingSsmControl }); _scripts.Add(checkingDiscreteOutputsIlsControl);
            var checkingLfControlSignalIlsControl = new CheckingLFControlSignalIlsControl(service, lib, sn++, new IScript[] { checkingInputControlIls, checkingSsmControl }); _scripts.Add(checkingLfControlSignalIlsControl);
            var checkingLFLocSignalLocControl = new CheckingLFLocSignalLocControl(service, lib, sn++, new IScript[] { checkingInputControlIls, checkingSsmControl }); _scripts.Add(checkingLFLocSignalLocControl);
            var checkingLFLocScalingSignalLocControl = new CheckingLFLocScalingSignalLocControl(service, lib, sn++, new IScript[] { checkingInputControlIls, checkingSsmControl }); _scripts.Add(checkingLFLocScalingSignalLocControl);
            var checkingLFGPSignalGPControl = new CheckingLFGPSignalGPControl(service, lib, sn++, new IScript[] { checkingInputControlIls, checkingSsmControl }); _scripts.Add(checkingLFGPSignalGPControl);
            var checkingLFGPScalingSignalGPControl = new CheckingLFGPScalingSignalGPControl(service, lib, sn++, new IScript[] { checkingInputControlIls, checkingSsmControl }); _scripts.Add(checkingLFGPScalingSignalGPControl);
            var checkingIlsTelephoneControl = new CheckingIlsTelephoneControl(service, lib, sn++, new IScript[] { checkingInputControlIls, checkingSsmControl }); _scripts.Add(checkingIlsTelephoneControl);
            var checkingModeStateControl = new CheckingSelfTestModeIls(service, lib, sn++, new IScript[] { checkingInputControlIls, checkingSsmControl }); _scripts.Add(checkingModeStateControl);
            var checkingBanPkControl = new CheckingBanPkControl(service, lib, sn++, new IScript[] { checkingInputControlIls, checkingSsmControl }); _scripts.Add(checkingBanPkControl);

            // Script 21, built with no dependencies.
            var discreteInputsOutputDataControl = new DiscreteInputsOutputDataControl(service, lib, sn++); _scripts.Add(discreteInputsOutputDataControl);



            // Scripts 22 to 28 and, below, 29 to 36 all depend on the three channel scripts.
            var operateIlsSynthReadyFreqGrid = new OperateIlsSynthReadyFreqGrid(service, lib, sn++, channelScripts); _scripts.Add(operateIlsSynthReadyFreqGrid);
            var operateBanPk = new OperateBanPk(service, lib, sn++, channelScripts); _scripts.Add(operateBanPk);
            var operateLocLFLocSignal = new OperateLocLFLocSignal(service, lib, sn++, channelScripts); _scripts.Add(operateLocLFLocSignal);
            var operateLocLFLocScalingSignal = new OperateLocLFLocScalingSignal(service, lib, sn++, channelScripts); _scripts.Add(operateLocLFLocScalingSignal);
            var operateGPLFGPSignal = new OperateGPLFGPSignal(service, lib, sn++, channelScripts); _scripts.Add(operateGPLFGPSignal);
            var operateGPLFGPScalingSignal = new OperateGPLFGPScalingSignal(service, lib, sn++, channelScripts); _scripts.Add(operateGPLFGPScalingSignal);
            var operateIlsTelephone = new OperateIlsTelephone(service, lib, sn++, channelScripts); _scripts.Add(operateIlsTelephone);

            var operateLocReadyAttr = new OperateLocReadyAttr(service, lib, sn++, channelScripts); _scripts.Add(operateLocReadyAttr);
            var operateGPReadyAttr = new OperateGPReadyAttr(service, lib, sn++, channelScripts); _scripts.Add(operateGPReadyAttr);
            var operateLocDdmAccuracy = new OperateLocDdmAccuracy(service, lib, sn++, channelScripts); _scripts.Add(operateLocDdmAccuracy);
            var operateGPDdmAccuracy = new OperateGPDdmAccuracy(service, lib, sn++, channelScripts); _scripts.Add(operateGPDdmAccuracy);
            var operateLocSensitivityThresholdUp = new OperateLocSensitivityThresholdUp(service, lib, sn++, channelScripts); _scripts.Add(operateLocSensitivityThresholdUp);
            var operateLocSensitivityThresholdDown = new OperateLocSensitivityThresholdDown(service, lib, sn++, channelScripts); _scripts.Add(operateLocSensitivityThresholdDown);
            var operateGPSensitivityThresholdUp = new OperateGPSensitivityThresholdUp(service, lib, sn++, channelScripts); _scripts.Add(operateGPSensitivityThresholdUp);
            var operateGPSensitivityThresholdDown = new OperateGPSensitivityThresholdDown(service, lib, sn++, channelScripts); _scripts.Add(operateGPSensitivityThresholdDown);
        }

        /// <summary>
        /// Returns the list built in the constructor, so every call gives the same instance with
        /// the same 36 scripts in sequence-number order.
        /// </summary>
        public IEnumerable<IScript> GetScripts()
        {
            return _scripts;
        }
    }
}

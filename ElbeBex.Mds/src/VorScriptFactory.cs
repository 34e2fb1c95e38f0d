/*
 * Builds a fixed set of VOR and marker test scripts, numbers them 1 to 38 in the order they are
 * constructed, and wires the dependencies between them. Dependencies are given either through the
 * constructor, as a fixed array or as the shared scr list, or afterwards through the Dependencies
 * property for the SPM chain. GetScripts hands out the scripts in the order they were numbered,
 * and Dispose releases each of them.
 */
using System;
using System.Collections.Generic;
using CommonKit;
using Tormeno.Net.Desc;
using ElbeBex.Mds.Drivers;

namespace ElbeBex.Mds
{
    /// <summary>
    /// Owns the scripts it creates, which stay in _scripts from construction until Dispose.
    /// </summary>
    public class VorScriptFactory : IScriptFactory, IDisposable
    {
        /// <summary>
        /// Holds all 38 scripts. The order of the Add calls is the order GetScripts returns, and it
        /// matches each script's sequence number.
        /// </summary>
        private readonly List<IScript> _scripts = new List<IScript>();

        public VorScriptFactory(IAscdComplexService service, iDeviceLibrary lib, ProgressCallback logCallback = null)
        {
            // scr is one list object passed to several constructors and filled step by step. It
            // ends up holding OutputChannelsVor, CheckingInputKitAssignVor and
            // CheckingInputChannelsVor.
            var scr = new List<IScript>();
            // Post-increment gives the first script number 1 and raises the counter after each
            // use, so the 38 scripts get numbers 1 to 38.
            var itemNumber = 1;
            // The three SPM scripts get no dependency list from their constructors; the chain
            // between them is set through the property below.
            var tScripCheckingSpm = new CheckingSpm(service, lib, itemNumber++);
            var tScripCheckingSpmLow = new CheckingSpmLow(service, lib, itemNumber++);
            var tScripCheckingSpmHigh = new CheckingSpmHigh(service, lib, itemNumber++);
            // Each SPM test depends on the one before it, which runs first.
            tScripCheckingSpmLow.Dependencies = new[] {tScripCheckingSpm};
            tScripCheckingSpmHigh.Dependencies = new[] {tScripCheckingSpmLow};
            // CheckingAfuPower is given no dependencies.
            var tScripCheckingAfuPower = new CheckingAfuPower(service, lib, itemNumber++);

            // OutputChannelsVor receives scr before OutputChannelsVor itself is added to the list.
            var tScripOutputChannelsVor = new OutputChannelsVor(service, lib, itemNumber++, scr);
            scr.Add(tScripOutputChannelsVor);
            var tScripCheckingInputKitAssignVor = new CheckingInputKitAssignVor(service, lib, itemNumber++, scr);
            scr.Add(tScripCheckingInputKitAssignVor);
            var tScripCheckingInputChannelsVor = new CheckingInputChannelsVor(service, lib, itemNumber++, scr);
            scr.Add(tScripCheckingInputChannelsVor);
            // Every script from here on that takes scr receives the list after all three entries
            // have been added.
            var tScripChekingWordFrequencyVor = new ChekingWordFrequencyVor(service, lib, itemNumber++, scr);
            var tScripChekingWordCorrectnessVor = new ChekingWordCorrectnessVor(service, lib, itemNumber++, scr);
            var tScripCheckingInvalidSourceIdBanVor = new CheckingInvalidSourceIdBanVor(service, lib, itemNumber++, scr);

            // The input control check depends only on the output channel check, not on the whole
            // scr list.
            var tScripCheckingInputControlVor = new CheckingInputControlVor(service, lib, itemNumber++,
                new[] {tScripOutputChannelsVor});

            var tScripCheckingSsmControl =
                new CheckingSsmControl(service, lib, itemNumber++, scr);
            // AfuValid depends on the SSM control check alone.
            var tScripCheckingAfuValid = new CheckingAfuValid(service, lib, itemNumber++,
                new[] {tScripCheckingSsmControl});
            // This script and the nine control scripts after it each get their own array holding
            // the same two dependencies, the input control check and the SSM control check.
            var tScripCheckingDiscreteOutputsVorControl =
                new CheckingDiscreteOutputsVorControl(service, lib, itemNumber++,
                    new IScript[] {tScripCheckingInputControlVor, tScripCheckingSsmControl});

            var tScripCheckingLFControlSignalVorControl =
                new CheckingLFControlSignalVorControl(service, lib, itemNumber++,
                    new IScript[] {tScripCheckingInputControlVor, tScripCheckingSsmControl});
            var tScripCheckingLFLocSignalVorControl = new CheckingLFLocSignalVorControl(service, lib, itemNumber++,
                new IScript[] {tScripCheckingInputControlVor, tScripCheckingSsmControl});
            var tScripCheckingLFLocScalingSignalVorControl =
                new CheckingLFLocScalingSignalVorControl(service, lib, itemNumber++,
                    new IScript[] {tScripCheckingInputControlVor, tScripCheckingSsmControl});
            var tScripCheckingVorTelephoneControl = new CheckingVorTelephoneControl(service, lib, itemNumber++,
                new IScript[] {tScripCheckingInputControlVor, tScripCheckingSsmControl});
            var tScripCheckingLFMarkerControlSignalControl =
                new CheckingLFMarkerControlSignalControl(service, lib, itemNumber++,
                    new IScript[] {tScripCheckingInputControlVor, tScripCheckingSsmControl});
            var tScripCheckingLFMarkerControl = new CheckingLFMarkerControl(service, lib, itemNumber++,
                new IScript[] {tScripCheckingInputControlVor, tScripCheckingSsmControl});
            var tScripCheckingLFMarkerTelephoneControl = new CheckingLFMarkerTelephoneControl(service, lib, itemNumber++,
                new IScript[] {tScripCheckingInputControlVor, tScripCheckingSsmControl});
            var tScripCheckingRPMOffControl = new CheckingRPMOffControl(service, lib, itemNumber++,
                new IScript[] {tScripCheckingInputControlVor, tScripCheckingSsmControl});
            var tScripCheckingSelfTestModeVor = new CheckingSelfTestModeVor(service, lib, itemNumber++,
                new IScript[] {tScripCheckingInputControlVor, tScripCheckingSsmControl});

            // All eight VOR operating scripts, up to the threshold-down check, take scr as their
            // dependencies.
            var tScripOperateVorSynthReadyFreqGrid = new OperateVorSynthReadyFreqGrid(service, lib, itemNumber++, scr);
            var tScripOperateVorLFLocSignal =
                new OperateVorLFLocSignal(service, lib, itemNumber++, scr);
            var tScripOperateVorLFLocScalingSignal =
                new OperateVorLFLocScalingSignal(service, lib, itemNumber++, scr);
            var tScripOperateVorTelephone =
                new OperateVorTelephone(service, lib, itemNumber++, scr);
            var tScripOperateVorReadyAttr = new OperateVorReadyAttr(service, lib, itemNumber++, scr);
            var tScripOperateVorAzimuthAccuracy = new OperateVorAzimuthAccuracy(service, lib, itemNumber++, scr);
            var tScripOperateVorSensitivityThresholdUp = new OperateVorSensitivityThresholdUp(service, lib, itemNumber++, scr);
            var tScripOperateVorSensitivityThresholdDown = new OperateVorSensitivityThresholdDown(service, lib, itemNumber++, scr);
            // The marker scripts take no dependencies, except RpmOff and Word222Indication, which
            // depend on the output channel check.
            var tScripOperateMarkerLfMarker = new OperateMarkerLFMarker(service, lib, itemNumber++);
            var tScripOperateMarkerDiscreteSensetivity = new OperateMarkerDiscreteSensetivity(service, lib, itemNumber++);
            var tScripOperateMarkerLfTelephone = new OperateMarkerLFTelephone(service, lib, itemNumber++);
            var tScripOperateMarkerRpmOff = new OperateMarkerRpmOff(service, lib, itemNumber++,
                new[] {tScripOutputChannelsVor});
            var tScripOperateMarkerWord222Indication = new OperateMarkerWord222Indication(service, lib, itemNumber++,
                new[] {tScripOutputChannelsVor});
            var tScripOperateMarkerDiscreteIndication = new OperateMarkerDiscreteIndication(service, lib, itemNumber++);
            var tScripOperateMarkerSensitivityThreshold =
                new OperateMarkerSensitivityThreshold(service, lib, itemNumber++);

            // Scripts are added in exactly the order they were constructed. A script's 1-based
            // position in _scripts therefore equals its sequence number; for example, the word
            // frequency check is eighth and was given number 8.
            _scripts.Add(tScripCheckingSpm);
            _scripts.Add(tScripCheckingSpmLow);
            _scripts.Add(tScripCheckingSpmHigh);
            _scripts.Add(tScripCheckingAfuPower);
            _scripts.Add(tScripOutputChannelsVor);
            _scripts.Add(tScripCheckingInputKitAssignVor);
            _scripts.Add(tScripCheckingInputChannelsVor);
            _scripts.Add(tScripChekingWordFrequencyVor);
            _scripts.Add(tScripChekingWordCorrectnessVor);
            _scripts.Add(tScripCheckingInvalidSourceIdBanVor);
            _scripts.Add(tScripCheckingInputControlVor);
            _scripts.Add(tScripCheckingSsmControl);
            _scripts.Add(tScripCheckingAfuValid);
            _scripts.Add(tScripCheckingDiscreteOutputsVorControl);
            _scripts.Add(tScripCheckingLFControlSignalVorControl);
            _scripts.Add(tScripCheckingLFLocSignalVorControl);
            _scripts.Add(tScripCheckingLFLocScalingSignalVorControl);
            _scripts.Add(tScripCheckingVorTelephoneControl);
            _scripts.Add(tScripCheckingLFMarkerControlSignalControl);
            _scripts.Add(tScripCheckingLFMarkerControl);
            _scripts.Add(tScripCheckingLFMarkerTelephoneControl);
            _scripts.Add(tScripCheckingRPMOffControl);
            _scripts.Add(tScripCheckingSelfTestModeVor);
            _scripts.Add(tScripOperateVorSynthReadyFreqGrid);
            _scripts.Add(tScripOperateVorLFLocSignal);
            _scripts.Add(tScripOperateVorLFLocScalingSignal);
            _scripts.Add(tScripOperateVorTelephone);
            _scripts.Add(tScripOperateVorReadyAttr);
            _scripts.Add(tScripOperateVorAzimuthAccuracy);
            _scripts.Add(tScripOperateVorSensitivityThresholdUp);
            _scripts.Add(tScripOperateVorSensitivityThresholdDown);
            _scripts.Add(tScripOperateMarkerLfMarker);
            _scripts.Add(tScripOperateMarkerDiscreteSensetivity);
            _scripts.Add(tScripOperateMarkerLfTelephone);
            _scripts.Add(tScripOperateMarkerRpmOff);
            _scripts.Add(tScripOperateMarkerWord222Indication);
            _scripts.Add(tScripOperateMarkerDiscreteIndication);
            _scripts.Add(tScripOperateMarkerSensitivityThreshold);
        }

        /// <summary>
        /// Returns the list instance itself, not a copy, in numbered order.
        /// </summary>
        public IEnumerable<IScript> GetScripts()
        {
            return _scripts;
        }

        /// <summary>
        /// Disposes each script in list order and skips any null entry.
        /// </summary>
        public void Dispose()
        {
            foreach (var cur in _scripts)
                cur?.Dispose();
        }
    }
}

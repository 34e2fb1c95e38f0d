/*
 * Groups the ASCD selector and the ILS and VOR output selectors under one screen and routes driver
 * data to them. Init subscribes both receiver selectors to connection-state changes and then
 * initializes all three children. Output selector samples received here are forwarded to the
 * matching child.
 */
#region using

using System;
using System.Threading;
using Caliburn.Micro;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using ElbeBex.View;


#endregion

namespace ElbeBex.Mds.ManualMode
{
    public class InputOutputSelectorViewModel : 
        ScreenWithEvents,
        IObserver<Sample<BIlsOutputSelector>>,
        IObserver<Sample<BVorOutputSelector>>        
    {
        public InputOutputSelectorViewModel(IWindowManager windowManager, iDeviceLibrary lib)
        {                  
            AscdSelector = new AscdSelectorViewModel(windowManager, lib) {Parent = this};
            IlsReceiverUnitOutputSelector = new IlsReceiverUnitOutputSelectorViewModel(windowManager, lib) { Parent = this };
            VorReceiverUnitOutputSelector = new VorReceiverUnitOutputSelectorViewModel(windowManager, lib) { Parent = this };             
        }

        public AscdSelectorViewModel AscdSelector { get; set; }
        public IlsReceiverUnitOutputSelectorViewModel IlsReceiverUnitOutputSelector { get; set; }
        public VorReceiverUnitOutputSelectorViewModel VorReceiverUnitOutputSelector { get; set; }

        public void Init(Net.Services.Mds.IAscd driver, CancellationToken cancel)
        {
            // Both receiver selectors receive each BlocksConnected change until the token is
            // cancelled.
            driver.BlocksConnected.Subscribe(IlsReceiverUnitOutputSelector, cancel);
            driver.BlocksConnected.Subscribe(VorReceiverUnitOutputSelector, cancel);            

            IlsReceiverUnitOutputSelector.Init(driver, cancel);
            VorReceiverUnitOutputSelector.Init(driver, cancel);
            AscdSelector.Init(driver, cancel);
        }
        

        public void OnNext(Sample<BIlsOutputSelector> value)
        {
            IlsReceiverUnitOutputSelector.OnNext(value);
        }

        public void OnNext(Sample<BVorOutputSelector> value)
        {
            VorReceiverUnitOutputSelector.OnNext(value);
        }

        /// <summary>
        /// Errors and completion from the sample streams are ignored, so the selectors keep their
        /// last shown values.
        /// </summary>
        public void OnError(Exception error)
        {
            
        }

        public void OnCompleted()
        {
            
        }
    }
}

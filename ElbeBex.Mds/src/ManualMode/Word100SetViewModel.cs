/*
 * Group view for ARINC word 100. It holds a send-word view model built from the driver and
 * library, plus receive-word view models reading channel 1 and channel 2 through the base getters.
 */
using Caliburn.Micro;
using Tormeno.Net.Desc;
using Net.Services.Mds;
using ElbeBex.Mds.VOR.ReceivWords;
using ElbeBex.Mds.VOR.SendWords;
using ElbeBex.View;

namespace ElbeBex.Mds.ManualMode
{
    public class Word100SetViewModel : WordBaseVorSetViewModel
    {
        #region Constructors

        public Word100SetViewModel(IMds driver, iDeviceLibrary lib)
        {
            DisplayName = "Слово 100";
            Description = "Азимут заданный №1 (ДК)";

            ActivateItem(SendWord = new VOR.SendWords.Word100ViewModel(driver, lib, true));
            ActivateItem(ReceivWordCh1 = new VOR.ReceivWords.Word100ViewModel(Channel1Getter, true));
            ActivateItem(ReceivWordCh2 = new VOR.ReceivWords.Word100ViewModel(Channel2Getter, true));
        }
        #endregion
    }
}

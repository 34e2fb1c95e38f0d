/*
 * Group view for ARINC word 110, built the same way as word 100. It holds a send-word view model
 * from driver and library, plus one receive-word view model for each channel getter.
 */
using Caliburn.Micro;
using Tormeno.Net.Desc;
using Net.Services.Mds;
using ElbeBex.Mds.VOR.ReceivWords;
using ElbeBex.Mds.VOR.SendWords;
using ElbeBex.View;

namespace ElbeBex.Mds.ManualMode
{
    public class Word110SetViewModel : WordBaseVorSetViewModel
    {
        #region Constructors

        public Word110SetViewModel(IMds driver, iDeviceLibrary lib)
        {
            DisplayName = "Слово 110";
            Description = "Азимут заданный №2 (ДК)";

            ActivateItem(SendWord = new VOR.SendWords.Word110ViewModel(driver, lib, true));
            ActivateItem(ReceivWordCh1 = new VOR.ReceivWords.Word110ViewModel(Channel1Getter, true));
            ActivateItem(ReceivWordCh2 = new VOR.ReceivWords.Word110ViewModel(Channel2Getter, true));
        }
        #endregion
    }
}

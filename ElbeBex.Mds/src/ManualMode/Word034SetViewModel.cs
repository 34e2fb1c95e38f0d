/*
 * Group view for ARINC word 034. It holds a send-word view model built from the driver and
 * library, plus one receive-word view model for each channel.
 */
using Caliburn.Micro;
using Tormeno.Net.Desc;
using Net.Services.Mds;
using ElbeBex.Mds.VOR.ReceivWords;
using ElbeBex.Mds.VOR.SendWords;
using ElbeBex.View;

namespace ElbeBex.Mds.ManualMode
{
    public class Word034SetViewModel : WordBaseVorSetViewModel
    {
        #region Constructors

        public Word034SetViewModel(IMds driver, iDeviceLibrary lib)
        {
            DisplayName = "Слово 034";
            Description = "Частота настройки";

            // The namespace prefixes pick between the two classes named Word034ViewModel, one
            // under VOR.SendWords and one under VOR.ReceivWords.
            ActivateItem(SendWord = new VOR.SendWords.Word034ViewModel(driver, lib, true));
            ActivateItem(ReceivWordCh1 = new VOR.ReceivWords.Word034ViewModel(Channel1Getter, true));
            ActivateItem(ReceivWordCh2 = new VOR.ReceivWords.Word034ViewModel(Channel2Getter, true));
        }
        #endregion

    }
}

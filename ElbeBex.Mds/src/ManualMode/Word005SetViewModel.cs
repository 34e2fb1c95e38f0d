/*
 * Group view for ARINC word 005. It holds two receive-word view models, one per channel through
 * Channel1Getter and Channel2Getter. SendWord is not assigned here, so this group has no send-word
 * view.
 */
using Caliburn.Micro;
using Tormeno.Net.Desc;
using Net.Services.Mds;
using ElbeBex.Mds.VOR.ReceivWords;
using ElbeBex.Mds.VOR.SendWords;
using ElbeBex.View;

namespace ElbeBex.Mds.ManualMode
{
    public class Word005SetViewModel : WordBaseVorSetViewModel
    {
        #region Constructors

        public Word005SetViewModel(IMds driver, iDeviceLibrary lib)
        {
            DisplayName = "Слово 005";
            Description = "Отклонение от заданного азимута";

            ActivateItem(ReceivWordCh1 = new Word005ViewModel(Channel1Getter, true));
            ActivateItem(ReceivWordCh2 = new Word005ViewModel(Channel2Getter, true));
        }
        #endregion
    }
}

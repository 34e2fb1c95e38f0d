/*
 * Group view for ARINC word 222. It holds only receive-word view models, one per channel through
 * Channel1Getter and Channel2Getter, and leaves SendWord unassigned.
 */
using Caliburn.Micro;
using Tormeno.Net.Desc;
using Net.Services.Mds;
using ElbeBex.Mds.VOR.ReceivWords;
using ElbeBex.Mds.VOR.SendWords;
using ElbeBex.View;

namespace ElbeBex.Mds.ManualMode
{
    public class Word222SetViewModel : WordBaseVorSetViewModel
    {
        #region Constructors

        public Word222SetViewModel(IMds driver, iDeviceLibrary lib)
        {
            DisplayName = "Слово 222";
            Description = "Азимут магнитный";

            ActivateItem(ReceivWordCh1 = new Word222ViewModel(Channel1Getter, true));
            ActivateItem(ReceivWordCh2 = new Word222ViewModel(Channel2Getter, true));
        }
        #endregion
    }
}

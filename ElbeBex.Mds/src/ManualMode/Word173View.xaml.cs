/*
 * Defines word 173's view and view model, which has no sender: only receivers for channels 1 and 2
 * are built.
 */
using System.Windows.Controls;

namespace ElbeBex.Mds.ManualMode
{
    public class Word173SetView : WordBaseSetView
    {
        public Word173SetView()
        {
        }
    }

    public class Word173SetViewModel : WordBaseIlsSetViewModel
    {
        public Word173SetViewModel(Net.Services.Mds.IMds driver, global::Tormeno.Net.Desc.iDeviceLibrary lib)
        {
            DisplayName = "Слово 173";
            Description = "Отклонение от курса";
            // SendWord is set to null, and that null is what ActivateItem is given.
            ActivateItem(SendWord = null);
            ActivateItem(ReceivWordCh1 = new ILS.ReceivWords.Word173ViewModel(Channel1Getter, true));
            ActivateItem(ReceivWordCh2 = new ILS.ReceivWords.Word173ViewModel(Channel2Getter, true));
        }
    }
}

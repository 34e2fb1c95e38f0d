/*
 * Defines word 174's view and view model, which has no sender: only receivers for channels 1 and 2
 * are built.
 */
using System.Windows.Controls;

namespace ElbeBex.Mds.ManualMode
{
    public class Word174SetView : WordBaseSetView
    {
        public Word174SetView()
        {
        }
    }

    public class Word174SetViewModel : WordBaseIlsSetViewModel
    {
        public Word174SetViewModel(Net.Services.Mds.IMds driver, global::Tormeno.Net.Desc.iDeviceLibrary lib)
        {
            DisplayName = "Слово 174";
            Description = "Отклонение от глиссады";
            // SendWord is set to null, and that null is what ActivateItem is given.
            ActivateItem(SendWord = null);
            ActivateItem(ReceivWordCh1 = new ILS.ReceivWords.Word174ViewModel(Channel1Getter, true));
            ActivateItem(ReceivWordCh2 = new ILS.ReceivWords.Word174ViewModel(Channel2Getter, true));
        }
    }
}

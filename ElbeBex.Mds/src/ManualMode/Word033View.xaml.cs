/*
 * Defines word 033's view and view model; the constructor sets title and description, then
 * activates a sender over driver and library and receivers fed by Channel1Getter and
 * Channel2Getter.
 */
using System.Windows.Controls;
using Tormeno.Net.Desc;
using Net.Services.Mds;

namespace ElbeBex.Mds.ManualMode
{
    public class Word033SetView : WordBaseSetView
    {
        public Word033SetView()
        {
        }
    }

    public class Word033SetViewModel : WordBaseIlsSetViewModel
    {
        public Word033SetViewModel(IMds driver, iDeviceLibrary lib)
        {
            DisplayName = "Слово 033";
            Description = "Частота настройки";
            // Each assignment's result is what ActivateItem receives, so the property and the
            // activated item are one instance.
            ActivateItem(SendWord = new ILS.SendWords.Word033ViewModel(driver, lib, true));
            ActivateItem(ReceivWordCh1 = new ILS.ReceivWords.Word033ViewModel(Channel1Getter, true));
            ActivateItem(ReceivWordCh2 = new ILS.ReceivWords.Word033ViewModel(Channel2Getter, true));
        }
    }
}

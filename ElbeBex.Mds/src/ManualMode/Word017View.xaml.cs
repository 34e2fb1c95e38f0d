/*
 * Defines word 017's view and view model, whose constructor activates a send child built from
 * driver and library, then receive children reading channels 1 and 2.
 */
using System.Windows.Controls;
using CommonKit;
using Net.Services.Mds;
using Tormeno.Net.Desc;

namespace ElbeBex.Mds.ManualMode
{
    public class Word017SetView : WordBaseSetView
    {
        public Word017SetView()
        {
        }
    }

    public class Word017SetViewModel : WordBaseIlsSetViewModel
    {
        public Word017SetViewModel(IMds driver, iDeviceLibrary lib)
        {
            DisplayName = "Слово 017";
            Description = "Курс заданный (ДДК)";
            ActivateItem(SendWord = new ILS.SendWords.Word017ViewModel(driver, lib, true));
            // Channel1Getter is a field initializer, so it is already set when this constructor
            // body runs.
            ActivateItem(ReceivWordCh1 = new ILS.ReceivWords.Word017ViewModel(Channel1Getter, true));
            ActivateItem(ReceivWordCh2 = new ILS.ReceivWords.Word017ViewModel(Channel2Getter, true));
        }
    }
}

/*
 * Defines word 105's view and view model, built like the other word sets: one sender using driver
 * and library, then receivers for both channels.
 */
using System.Windows.Controls;

namespace ElbeBex.Mds.ManualMode
{
    public class Word105SetView : WordBaseSetView
    {
        public Word105SetView()
        {
        }
    }

    public class Word105SetViewModel : WordBaseIlsSetViewModel
    {
        /// <summary>
        /// Takes the same parameters as the other word sets, written with fully qualified type
        /// names.
        /// </summary>
        public Word105SetViewModel(Net.Services.Mds.IMds driver, global::Tormeno.Net.Desc.iDeviceLibrary lib)
        {
            DisplayName = "Слово 105";
            Description = "Курс заданный (ДК)";
            ActivateItem(SendWord = new ILS.SendWords.Word105ViewModel(driver, lib, true));
            ActivateItem(ReceivWordCh1 = new ILS.ReceivWords.Word105ViewModel(Channel1Getter, true));
            ActivateItem(ReceivWordCh2 = new ILS.ReceivWords.Word105ViewModel(Channel2Getter, true));
        }
    }
}

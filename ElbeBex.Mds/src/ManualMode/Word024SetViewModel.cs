/*
 * Groups one send view model for VOR word 024 with two receive view models. Each receive view
 * model reads its channel's slice of the VorPackage through Channel1Getter or Channel2Getter, and
 * WordBaseVorSetViewModel fans the package out to them.
 */
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services.Mds;

namespace ElbeBex.Mds.ManualMode
{
    public class Word024SetViewModel : WordBaseVorSetViewModel
    {
        public Word024SetViewModel(IMds driver, iDeviceLibrary lib)
        {
            this.DisplayName = @"Слово 024";
            this.Description = @"Азимут заданный №1 (ДДК)";

            this.ActivateItem(SendWord = new VOR.SendWords.Word024ViewModel(driver, lib, true));
            this.ActivateItem(ReceivWordCh1 = new VOR.ReceivWords.Word024ViewModel(Channel1Getter, true));
            this.ActivateItem(ReceivWordCh2 = new VOR.ReceivWords.Word024ViewModel(Channel2Getter, true));
        }
    }
}

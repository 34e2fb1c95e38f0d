/*
 * Groups one send view model for VOR word 027 with two receive view models. Each receive view
 * model gets its channel's slice of the VorPackage through Channel1Getter or Channel2Getter when
 * the base class forwards updates.
 */
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services.Mds;

namespace ElbeBex.Mds.ManualMode
{
    public class Word027SetViewModel : WordBaseVorSetViewModel
    {
        public Word027SetViewModel(IMds driver, iDeviceLibrary lib)
        {
            this.DisplayName = @"Слово 027";
            this.Description = @"Азимут заданный №2 (ДДК)";

            this.ActivateItem(SendWord = new VOR.SendWords.Word027ViewModel(driver, lib, true));
            this.ActivateItem(ReceivWordCh1 = new VOR.ReceivWords.Word027ViewModel(Channel1Getter, true));
            this.ActivateItem(ReceivWordCh2 = new VOR.ReceivWords.Word027ViewModel(Channel2Getter, true));
        }
    }
}

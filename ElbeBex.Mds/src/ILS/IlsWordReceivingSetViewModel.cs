/*
 * Panel for one channel's received ILS words. The title and slice getters are handed to the base
 * class. Five word view models from the ReceivWords namespace are added as children, in the order
 * 017, 033, 105, 173, 174.
 */
using ElbeBex.Mds.ILS.ReceivWords;
using System;

namespace ElbeBex.Mds.ILS
{
    public class IlsWordReceivingSetViewModel : ControlsGroupViewModel<IlsPackage, PackageForGroupUpdateIls>
    {
        public IlsWordReceivingSetViewModel(Func<IlsPackage, string> title, Func<IlsPackage, PackageForGroupUpdateIls> getter) :
            base(title, getter)
        {
            ActivateItem(new Word017ViewModel());
            ActivateItem(new Word033ViewModel());
            ActivateItem(new Word105ViewModel());
            ActivateItem(new Word173ViewModel());
            ActivateItem(new Word174ViewModel());
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            UpdateWidth(4);
        }

        private void UpdateWidth(int width)
        {
            // Returns without change when no view is attached or the view is of another type.
            var v = GetView() as IlsWordReceivingSetView;
            if (v == null)
                return;
            // Width is counted in steps of 100 minus a 10 gap, so a width of 4 gives 390.
            v.Width = (width) * 100 - 10;
        }
    }
}

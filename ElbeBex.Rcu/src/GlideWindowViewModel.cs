/*
 * MEF-exported window for a GLIDE device, created new for each import; its only own behaviour is
 * supplying the GLIDE driver to the ILS window base.
 */
using System.ComponentModel.Composition;
using Caliburn.Micro;
using ElbeBex.UrbNet;

namespace ElbeBex.Rcu
{
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class GlideWindowViewModel : ILSWindowViewModelBase
    {
        [ImportingConstructor]
        public GlideWindowViewModel(IWindowManager windowManager)
            : base(windowManager)
        {
        }

        protected override IILSDriver2 CreateILSDriver()
        {
            return UrbNetHelper.GetGLIDE(UrbNetService.Instance);
        }
    }
}

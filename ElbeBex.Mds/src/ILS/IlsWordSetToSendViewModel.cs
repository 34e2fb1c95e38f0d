/*
 * Adapts the generic word-sending panel to ILS-85. It tells the base class how to read and write
 * the kit and input-selection fields of BIlsOutputSelector as integers. It also lists which words
 * can be sent and how to load and store the selector on the driver.
 */
using Caliburn.Micro;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using Net.Services.Mds;
using ElbeBex.Mds.ILS.SendWords;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElbeBex.Mds.ILS
{
    public class IlsWordSetToSendViewModel : BaseWordSetToSendViewModel<BIlsOutputSelector>
    {
        public IlsWordSetToSendViewModel(IMds driver, iDeviceLibrary lib) :
            base(driver, lib)
        {
            DisplayName = "ILS-85. Отправка слов ARINC-429";
        }

        /// <summary>
        /// The int casts let the base handle kit and input selection without knowing the enum
        /// types; C# casts any int to an enum, even one with no named member.
        /// </summary>
        protected override Func<BIlsOutputSelector, int> KitGetter => a => (int)a.Kit;
        protected override Action<int, BIlsOutputSelector> KitSetter => (kit, a) => a.Kit = (EKitOutputEnum)kit;
        protected override Func<BIlsOutputSelector, int> InputSelectionGetter => a => (int)a.InputSelection;
        protected override Action<int, BIlsOutputSelector> InputSelectionSetter => (inpSel, a) => a.InputSelection = (EInputSelectionEnum)inpSel;

        /// <summary>
        /// Only words 017, 033 and 105 can be sent, in that order, although the receiving panels
        /// also show 173 and 174.
        /// </summary>
        protected override IEnumerable<IScreen> GetWords(IMds driver, iDeviceLibrary lib)
        {
            return new List<IScreen>
            {
                new Word017ViewModel(driver, lib),
                new Word033ViewModel(driver, lib),
                new Word105ViewModel(driver, lib)
            };
        }

        protected override Task<BIlsOutputSelector> GetOutputSelector(IMds driver) => driver.GetIlsOutputSelector();

        /// <summary>
        /// The driver hands its own selector to the callback, and the edited selector's fields are
        /// copied into it instead of the object being replaced.
        /// </summary>
        protected override Task SetOutputSelector(IMds driver, BIlsOutputSelector selector)
            => driver.SetIlsOutputSelector(a => a.GetInstance().copyFrom(selector.GetInstance()));

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view); UpdateWidth(4);
        }

        private void UpdateWidth(int width)
        {
            var v = GetView() as IlsWordSetToSendView;
            if (v == null)
                return;
            // Same sizing rule as the receiving panel: 4 gives 390.
            v.Width = (width) * 100 - 10;
        }
    }
}

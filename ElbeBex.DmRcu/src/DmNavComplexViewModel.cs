/*
 * Shows status labels for one navigation complex and passes each NavComplexReason update on to
 * them. The first label always reports the complex status, rated Undefined when the kit is off and
 * OK otherwise. Further labels depend on the configured type: KIT_A_KIT_B adds two, one per kit;
 * KIT_A or KIT_B adds one built from the config's kit state; any other type adds none.
 */
using System;
using System.Linq;
using Tormeno.Net.Desc;
using Net.Services.DmV4;
using CommonKit;
using ElbeBex.View;

namespace ElbeBex.DmRcu
{
    public class DmNavComplexViewModel :
        ConductorAllActiveWithEvents<StatusLabelViewModel>
    {
        private readonly NavigationComplexConfig _complexConfig;

        public DmNavComplexViewModel(NavigationComplexConfig complexConfig)
        {
            _complexConfig = complexConfig;
            DisplayName = $"Комплекс: {_complexConfig.Title}";

            // Each label gets three selectors over the reason: its title, the text shown, and the
            // Dm734Status rating.
            ActivateItem(new StatusLabelViewModel<NavComplexReason>(a => a.Complex_statusItemProxyType().Title,
                a => InstanceAdapter.GetBitfieldStringValue(a.Complex_statusGetInstance()),
                a => a.Complex_status == ENavComplexKitStatusEnum.ENavComplexKitOFF
                    ? Dm734Status.Undefined
                    : Dm734Status.OK));

            switch (_complexConfig.Type)
            {
                case eNavComplexType.KIT_A_KIT_B:
                    ActivateItem(new StatusLabelViewModel<NavComplexReason>(
                        a => a.Kit_a_statusItemProxyType().Title,
                        a => InstanceAdapter.GetBitfieldStringValue(a.Kit_a_statusGetInstance()),
                        a => Dm734V4.ToDmRating(a.Kit_a_status)));
                    ActivateItem(new StatusLabelViewModel<NavComplexReason>(
                        a => a.Kit_b_statusItemProxyType().Title,
                        a => InstanceAdapter.GetBitfieldStringValue(a.Kit_b_statusGetInstance()),
                        a => Dm734V4.ToDmRating(a.Kit_b_status)));
                    break;
                case eNavComplexType.KIT_A:
                case eNavComplexType.KIT_B:
                    // For a single kit the title comes from the config, and KitStateValue yields a
                    // pair whose Value is displayed and whose Key is converted into the rating.
                    ActivateItem(new StatusLabelViewModel<NavComplexReason>(
                        _complexConfig.KitStateTitle,
                        a => _complexConfig.KitStateValue(a).Value,
                        a => Dm734V4.ToDmRating(_complexConfig.KitStateValue(a).Key)));
                    break;
            }
        }

        public void Update(NavComplexReason reason)
        {
            // Only children implementing IUpdatable<NavComplexReason> receive the reason; the as
            // cast yields null for the others, which are skipped.
            foreach (var a in Items
                .Select(a => a as IUpdatable<NavComplexReason>)
                .IgnoreNulls())
            {
                a.Update(reason);
            }
        }
    }
}

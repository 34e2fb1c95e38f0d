/*
 * Shows the ILS input-indicator readings as a group of rows, each row reading one field of an
 * SIlsInputIndicator sample through lambdas. The group shows only while an ILS block is connected,
 * and any failed or empty sample sets its state rows back to unknown. RightPanelViewModel feeds it
 * both the connected-block changes and the polled indicator samples.
 */
#region

using System;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using Net.Services.Mds;
using ElbeBex.View;
using Screen = Caliburn.Micro.Screen;

#endregion

namespace ElbeBex.Mds.ManualMode
{
    public class IlsInputSignalsViewModel : InputSignalsViewModel<SIlsInputIndicator>, IObserver<Sample<SIlsInputIndicator>>
    {
        public IlsInputSignalsViewModel(iDeviceLibrary lib)
        {
            DisplayName = "Выходные сигналы ILS-85";

            // A fresh indicator built from the library gives the rows a first value to bind to
            // before any real sample arrives.
            var lab = new SIlsInputIndicator(lib);

            // This serviceability row and the state rows below are updated in the order they are
            // added, from the same sample.
            ActivateItem(new ServiceabilityViewModel<SIlsInputIndicator>(_ => "Биты исправности", a => a.Serviceability));

            // Rows given a third lambda also show a text for the boolean, for example true gives
            // "Включена".
            ActivateItem(new ValueWithStateViewModel<SIlsInputIndicator>(
                a => a.Other.PchOnItemProxyType().Title,
                a => a.Other.PchOn,
                a => a.Other.PchOn ? "Включена" : "Отключена"));

            ActivateItem(new ValueWithStateViewModel<SIlsInputIndicator>(
                a => a.Other.PoodgItemProxyType().Title,
                a => a.Other.Poodg));

            ActivateItem(new ValueWithStateViewModel<SIlsInputIndicator>(
                a => a.Other.PoodkItemProxyType().Title,
                a => a.Other.Poodk));

            ActivateItem(new ValueWithStateViewModel<SIlsInputIndicator>(
                a => a.Other.ProdgItemProxyType().Title,
                a => a.Other.Prodg));

            ActivateItem(new ValueWithStateViewModel<SIlsInputIndicator>(
                a => a.Other.ProdkItemProxyType().Title,
                a => a.Other.Prodk));

            ActivateItem(new ValueWithStateViewModel<SIlsInputIndicator>(
                a => a.Other.SchgReadyItemProxyType().Title,
                a => a.Other.SchgReady,
                a => a.Other.SchgReady ? "Готов" : "Не готов"));

            ActivateItem(new ValueWithStateViewModel<SIlsInputIndicator>(
                a => a.Other.SchkReadyItemProxyType().Title,
                a => a.Other.SchkReady,
                a => a.Other.SchkReady ? "Готов" : "Не готов"));

            // The group stays hidden until the first connected-block value says ILS.
            IsVisible = false;

            Update(lab);

            // Called after Update so that the placeholder values from the library indicator show
            // as unknown, not as real readings.
            SetToUnknown();
        }

        /// <summary>
        /// Unlike the base class, which also shows the group for VOR, this override shows it only
        /// for ILS.
        /// </summary>
        public override void OnNext(EConnectedBlocksEnum value)
        {
            IsVisible = value == EConnectedBlocksEnum.Ils;
        }

        public void OnNext(Sample<SIlsInputIndicator> value)
        {
            // A null value is expected whenever the right panel is not polling, so a paused panel
            // also resets the rows to unknown.
            if (value.IsError || value.Value == null)
            {
                SetToUnknown();
                return;
            }

            Update(value.Value);
        }
    }
}

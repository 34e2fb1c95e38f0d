/*
 * Maps each valid SuplyStruct to four power rows: input mains, battery, UPS output and kit supply.
 * A set flag means Error and a clear flag means Normal. An invalid structure puts all four rows
 * into the unknown state.
 */
using System;
using ElbeBex.UrbNet;
using ElbeBex.View;

namespace ElbeBex.Rcu
{
    public class PowerSupplyViewModel : StateValueCollectionViewModel, IObserver<SuplyStruct>
    {
        /// <summary>
        /// Titles here must match those used in OnNext, because the rows are addressed by title.
        /// </summary>
        public void SetAllToUnknownState()
        {
            this["Входная сеть"].Set("Неизвестно", ValueStateEnum.Unknown);
            this["АБ"].Set("Неизвестно", ValueStateEnum.Unknown);
            this["Вых. ИБП"].Set("Неизвестно", ValueStateEnum.Unknown);
            this["Питание комплекта"].Set("Неизвестно", ValueStateEnum.Unknown);
        }

        public void OnNext(SuplyStruct value)
        {
            if (value.IsValid)
            {
                if (value.AcFail)
                {
                    this["Входная сеть"].Set("Авария", ValueStateEnum.Error);
                }
                else
                {
                    this["Входная сеть"].Set("Норма", ValueStateEnum.Normal);
                }

                if (value.BatteryLow)
                {
                    this["АБ"].Set("Авария", ValueStateEnum.Error);
                }
                else
                {
                    this["АБ"].Set("Норма", ValueStateEnum.Normal);
                }

                if (value.DcLow)
                {
                    this["Вых. ИБП"].Set("Авария", ValueStateEnum.Error);
                }
                else
                {
                    this["Вых. ИБП"].Set("Норма", ValueStateEnum.Normal);
                }

                // V24 follows the same rule as the other flags: true is shown as a failure of the
                // kit supply.
                if (value.V24)
                {
                    this["Питание комплекта"].Set("Авария", ValueStateEnum.Error);
                }
                else
                {
                    this["Питание комплекта"].Set("Норма", ValueStateEnum.Normal);
                }
            }
            else
            {
                SetAllToUnknownState();
            }
        }


        /// <summary>
        /// Errors and completion are ignored, and the rows keep their last state.
        /// </summary>
        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
        }
    }
}

using System;
using ElbeBex.UrbNet;
using ElbeBex.View;

namespace ElbeBex.Rcu
{
    /// <summary>
    /// Maps power supply flags to rows; each set flag means fault, clear means normal.
    /// </summary>
    public class PowerSupplyViewModel : StateValueCollectionViewModel, IObserver<SuplyStruct>
    {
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
                    this["Входная сеть"].Set("Авария", ValueStateEnum.Alarm);
                }
                else
                {
                    this["Входная сеть"].Set("Норма", ValueStateEnum.Success);
                }

                if (value.BatteryLow)
                {
                    this["АБ"].Set("Авария", ValueStateEnum.Alarm);
                }
                else
                {
                    this["АБ"].Set("Норма", ValueStateEnum.Success);
                }

                if (value.DcLow)
                {
                    this["Вых. ИБП"].Set("Авария", ValueStateEnum.Alarm);
                }
                else
                {
                    this["Вых. ИБП"].Set("Норма", ValueStateEnum.Success);
                }

                // A set V24 flag is shown as a kit power fault.
                if (value.V24)
                {
                    this["Питание комплекта"].Set("Авария", ValueStateEnum.Alarm);
                }
                else
                {
                    this["Питание комплекта"].Set("Норма", ValueStateEnum.Success);
                }
            }
            else
            {
                SetAllToUnknownState();
            }
        }


        /// <summary>
        /// Errors and completion are ignored, so rows keep their last state.
        /// </summary>
        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
        }
    }
}

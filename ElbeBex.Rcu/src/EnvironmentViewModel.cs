/*
 * Shows the equipment room's sensor states as rows: two mains inputs, the fire detector, the
 * motion sensor, the light barrier and the temperature. Each valid EnvironmentStruct rewrites
 * every row, showing a tripped flag as Error and a clear one as Normal. An invalid structure sets
 * every row to unknown. Rows are addressed by title through GetOrCreate.
 */
using System;
using Caliburn.Micro;
using ElbeBex.UrbNet;
using ElbeBex.View;
using System.Globalization;

namespace ElbeBex.Rcu
{
    public class EnvironmentViewModel : StateValueCollectionViewModel, IObserver<EnvironmentStruct>
    {
        public EnvironmentViewModel()
        {
            DisplayName = "Состояние аппаратной";
        }

        public void OnNext(EnvironmentStruct v)
        {
            if (v.IsValid)
            {
                // AcFail1 drives the "Дополнительная сеть" row and AcFail2 drives the "Основная
                // сеть" row.
                if (v.AcFail1)
                {
                    GetOrCreate("Дополнительная сеть").Set("Авария", ValueStateEnum.Error);
                }
                else
                {
                    GetOrCreate("Дополнительная сеть").Set("Норма", ValueStateEnum.Normal);
                }

                if (v.AcFail2)
                {
                    GetOrCreate("Основная сеть").Set("Авария", ValueStateEnum.Error);
                }
                else
                {
                    GetOrCreate("Основная сеть").Set("Норма", ValueStateEnum.Normal);
                }

                if (v.SmokeSensor)
                {
                    GetOrCreate("Извещатель пожарный").Set("Пожар", ValueStateEnum.Error);
                }
                else
                {
                    GetOrCreate("Извещатель пожарный").Set("Норма", ValueStateEnum.Normal);
                }

                if (v.MovementSensor)
                {
                    GetOrCreate("Датчик движения").Set("Проникновение", ValueStateEnum.Error);
                }
                else
                {
                    GetOrCreate("Датчик движения").Set("Норма", ValueStateEnum.Normal);
                }

                // The four checks cover every combination of LightBarrierEnable and
                // LightBarrierFailed, so exactly one of them runs. A failure is shown as Error
                // whether the barrier is on or off.
                if (v.LightBarrierEnable && v.LightBarrierFailed)
                {
                    GetOrCreate("Светоограждение").Set("Включено, Авария", ValueStateEnum.Error);
                }

                if (!v.LightBarrierEnable && v.LightBarrierFailed)
                {
                    GetOrCreate("Светоограждение").Set("Выключено, Авария", ValueStateEnum.Error);
                }

                if (v.LightBarrierEnable && !v.LightBarrierFailed)
                {
                    GetOrCreate("Светоограждение").Set("Включено, Норма", ValueStateEnum.Normal);
                }

                if (!v.LightBarrierEnable && !v.LightBarrierFailed)
                {
                    GetOrCreate("Светоограждение").Set("Выключено, Норма", ValueStateEnum.Normal);
                }

                // Temperature is printed with the invariant culture, so any fractional part uses a
                // point whatever the system locale. The row is always Normal, with no range check.
                GetOrCreate("Температура в аппартной")
                    .Set(v.Temperature.ToString(CultureInfo.InvariantCulture), ValueStateEnum.Normal);
            }
            else
            {
                SetAllToUnknownState();
            }
        }

        /// <summary>
        /// This is public, so code outside OnNext can reset the rows too. The titles must match
        /// those used in OnNext so that the same rows are updated.
        /// </summary>
        public void SetAllToUnknownState()
        {
            GetOrCreate("Дополнительная сеть").Set("Неизвестно", ValueStateEnum.Unknown);
            GetOrCreate("Основная сеть").Set("Неизвестно", ValueStateEnum.Unknown);
            GetOrCreate("Извещатель пожарный").Set("Неизвестно", ValueStateEnum.Unknown);
            GetOrCreate("Датчик движения").Set("Неизвестно", ValueStateEnum.Unknown);
            GetOrCreate("Светоограждение").Set("Неизвестно", ValueStateEnum.Unknown);
            GetOrCreate("Температура в аппартной").Set("Неизвестно", ValueStateEnum.Unknown);
        }


        /// <summary>
        /// Stream errors and completion are ignored.
        /// </summary>
        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
        }
    }
}

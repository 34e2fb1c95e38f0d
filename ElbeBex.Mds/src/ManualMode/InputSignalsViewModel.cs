/*
 * Base for the input-signal groups: it shows or hides the group from the connected-block value and
 * can blank every state row at once.
 */
using System;
using System.Linq;
using CommonKit;
using Net.Services.ASCD;
using Net.Services.Mds;
using ElbeBex.View;

namespace ElbeBex.Mds.ManualMode
{
    public class InputSignalsViewModel<T> : ControlsGroupViewModel<T>, IObserver<EConnectedBlocksEnum>
    {
        public virtual void OnNext(EConnectedBlocksEnum value)
        {
            // None, Both and Unknown hide the group, while ILS or VOR alone shows it. Any value
            // outside the enum throws.
            switch (value)
            {
                case EConnectedBlocksEnum.None:
                case EConnectedBlocksEnum.Both:
                case EConnectedBlocksEnum.Unknown:
                    IsVisible = false;
                    break;
                case EConnectedBlocksEnum.Ils:
                    IsVisible = true;
                    break;
                case EConnectedBlocksEnum.Vor:
                    IsVisible = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected void SetToUnknown()
        {
            // Items that are not ValueWithStateViewModel cast to null and are dropped, so other
            // rows keep their values.
            Items.Select(a => a as ValueWithStateViewModel).IgnoreNulls().ForEach(a => a.SetToUnknown());
        }

        /// <summary>
        /// Errors and completion of the observed stream are ignored, and the group keeps its last
        /// visibility.
        /// </summary>
        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
        }
    }
}

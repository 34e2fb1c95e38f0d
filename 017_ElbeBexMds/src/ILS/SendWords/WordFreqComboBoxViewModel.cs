using Caliburn.Micro;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using Net.Services.Mds;
using ElbeBex.Mds;
using ElbeBex.Mds.VOR.SendWords;
using System;
using System.Reactive;

namespace ElbeBex.Mds.ILS.SendWords
{
    /// <summary>
    /// Frequency selector for word 033; keeps the current work mode.
    /// </summary>
    public class WordFreqComboBoxViewModel : ComboBoxWithUpDownViewModel<IArincWord<BArincWord033>>
    {
        private EIlsWorkModeEnum _mode;

        private static int ToHerz(double valueInMHz)
            => (int)Math.Round(valueInMHz * 100) * 10000;
        private static double ToMHerz(int valueInHz)
            => valueInHz / 1000000.0;
    }
}

/*
 * Frequency selector for word 033. Its items come from ArincWord033.GetAvailableFrequencies for
 * the current work mode. The combo box works with an integer value, which is the word's frequency
 * converted from MHz to Hz.
 */
using Caliburn.Micro;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using Net.Services.Mds;
using ElbeBex.Mds;
using ElbeBex.Mds.VOR.SendWords;
using System;
using System.Reactive;
using System.Linq;

namespace ElbeBex.Mds.ILS.SendWords
{
    public class WordFreqComboBoxViewModel : ComboBoxWithUpDownViewModel<IArincWord<BArincWord033>>
    {
        /// <summary>
        /// Holds the enum's default value until UpdateWordMode sets another mode; the constructor
        /// fills the list for that default.
        /// </summary>
        private EIlsWorkModeEnum _mode;

        /// <summary>
        /// Rounds to whole hundredths of a MHz before scaling, so the result is a multiple of 10
        /// kHz. For example, 108.15 becomes 10815 and then 108150000, even if the double is
        /// slightly off. The int result holds values up to 2147.48 MHz.
        /// </summary>
        private static int ToHerz(double valueInMHz)
            => (int)Math.Round(valueInMHz * 100) * 10000;
        /// <summary>
        /// Inverse of ToHerz: 108150000 gives 108.15.
        /// </summary>
        private static double ToMHerz(int valueInHz)
            => valueInHz / 1000000.0;

        public WordFreqComboBoxViewModel()
            : base(_ => "Частота, МГц", a => ToHerz(((ArincWord033)a).Frequence), (hz, a) => ((ArincWord033)a).Frequence = ToMHerz(hz))
        {
            FillFrequencies();
        }

        /// <summary>
        /// The work mode of word 033 decides its frequency grid: the list is filled anew when it
        /// changes.
        /// </summary>
        public void UpdateWordMode(EIlsWorkModeEnum mode)
        {
            // The same mode keeps the list and its current selection; only a new mode clears and
            // refills it.
            if (mode == _mode) return;
            _mode = mode;
            FillFrequencies();
        }

        private void FillFrequencies()
        {
            Items.Clear();
            // Each pair's key becomes the item text and its value becomes the tag.
            Items.AddRange(ArincWord033.GetAvailableFrequencies(_mode).Select(a => new ComboBoxItemViewModel
            {
                DisplayName = a.Key,
                Tag = a.Value
            }));
        }
    }
}

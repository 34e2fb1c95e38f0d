/*
 * Formats one set of LocMod RTT readings as display strings and raises change notifications for a
 * bound view. A null reading shows "?" in all four fields. Otherwise SDM, DDM and phase difference
 * get one decimal and temperature gets none; for example, an Sdm of 40.06 becomes "40.1 %".
 */
using System;
using Caliburn.Micro;
using ElbeBex.UrbNet;

namespace ElbeBex.Rcu
{
    public class LocModRttViewModel : PropertyChangedBase, IHaveDisplayName, IObserver<LocModRttData>
    {
        private string _sdm;
        private string _ddm;
        private string _diffPahze;
        private string _temperature;
        private string _displayName;

        public void OnNext(LocModRttData value)
        {
            if (value == null)
            {
                Sdm = "?";
                Ddm = "?";
                DiffPahze = "?";
                Temperature = "?";
            }
            else
            {
                Sdm = $"{value.Sdm:N1} %";
                Ddm = $"{value.Ddm:N1} %";
                DiffPahze = $"{value.DiffPhase:N1} °";
                Temperature = $"{value.Temperature:N0} °";
            }
        }

        public string Sdm
        {
            get { return _sdm; }
            set
            {
                // Identical strings are not announced again, so repeated equal readings cause no
                // UI refresh.
                if (value == _sdm) return;
                _sdm = value;
                NotifyOfPropertyChange(() => Sdm);
            }
        }

        public string Ddm
        {
            get { return _ddm; }
            set
            {
                if (value == _ddm) return;
                _ddm = value;
                NotifyOfPropertyChange(() => Ddm);
            }
        }

        public string DiffPahze
        {
            get { return _diffPahze; }
            set
            {
                if (value == _diffPahze) return;
                _diffPahze = value;
                NotifyOfPropertyChange(() => DiffPahze);
            }
        }

        public string Temperature
        {
            get { return _temperature; }
            set
            {
                if (value == _temperature) return;
                _temperature = value;
                NotifyOfPropertyChange(() => Temperature);
            }
        }


        /// <summary>
        /// Errors and completion are ignored, and the fields keep their last text.
        /// </summary>
        public void OnError(Exception error)
        {
            
        }

        public void OnCompleted()
        {
            
        }

        /// <summary>
        /// Nothing in this class sets DisplayName; an owner assigns it.
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                if (value == _displayName) return;
                _displayName = value;
                NotifyOfPropertyChange(() => DisplayName);
            }
        }

    }
}

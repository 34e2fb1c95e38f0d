/*
 * Holds the editable report header fields for the print parameters dialog. LoadFrom copies them in
 * from a PrintParamConfig and sets the window title, the user edits the bound properties, Apply or
 * Cancel closes the dialog with true or false, and SaveTo copies the edits back into a config.
 */
using System;
using Caliburn.Micro;
using Net.Services;
using ElbeBex.Core;

namespace ElbeBex.RcuV2
{
    public class PrintParamViewModel : Screen
    {
        private string _airfield;
        private string _mlc;
        private string _sn;
        private string _position;
        private string _fullName;

        /// <summary>
        /// Call before showing the dialog, since the window title is set here.
        /// </summary>
        public void LoadFrom(PrintParamConfig config)
        {
            DisplayName = RS.PrintParamViewModel_DisplayName;
            Airfield = config.Airfield;
            Mlc = config.Mlc;
            Sn = config.Sn;
            Position = config.Position;
            FullName = config.FullName;
        }

        public void SaveTo(PrintParamConfig config)
        {
            config.Airfield = Airfield;
            config.Mlc = Mlc;
            config.Sn = Sn;
            config.Position = Position;
            config.FullName = FullName;
            // Date is not loaded by LoadFrom; it is overwritten with the local time of saving on
            // every SaveTo.
            config.Date = DateTime.Now;
        }

        public string Airfield
        {
            get { return _airfield; }
            set
            {
                // String equality compares contents, so setting the same text again raises no
                // notification.
                if (value == _airfield) return;
                _airfield = value;
                NotifyOfPropertyChange(() => Airfield);
            }
        }

        public string Mlc
        {
            get { return _mlc; }
            set
            {
                if (value == _mlc) return;
                _mlc = value;
                NotifyOfPropertyChange(() => Mlc);
            }
        }

        public string Sn
        {
            get { return _sn; }
            set
            {
                if (value == _sn) return;
                _sn = value;
                NotifyOfPropertyChange(() => Sn);
            }
        }
        public string Position
        {
            get { return _position; }
            set
            {
                if (value == _position) return;
                _position = value;
                NotifyOfPropertyChange(() => Position);
            }
        }
        public string FullName
        {
            get { return _fullName; }
            set
            {
                if (value == _fullName) return;
                _fullName = value;
                NotifyOfPropertyChange(() => FullName);
            }
        }

        public void Apply()
        {
            // The true or false passed to TryClose becomes the result of ShowDialog, which
            // PrintBase treats as confirm or cancel.
            this.TryClose(true);
        }

        public void Cancel()
        {
            this.TryClose(false);
        }
    }
}

/*
 * Wraps one EAirPolicyEnum value for display. The constructor stores the level, takes its display
 * name from ProbeInterfaceHelper, sets exactly one of five Visibility properties to Visible and
 * sets the other four to Hidden. A view can then bind each colour marker to its own property.
 * Every property setter returns early on an unchanged value and otherwise raises a Caliburn.Micro
 * property-change notification. Level is fixed at construction, while the Visibility properties
 * and DisplayName stay settable afterwards.
 */
using System;
using System.Windows;
using Caliburn.Micro;
using Net.Services.Drivers;
using Net.Services.Drivers.Probe;

namespace ElbeBex.Probe
{
    public class LevelViewModel : PropertyChangedBase, IHaveDisplayName
    {
        /// <summary>
        /// Each Visibility field starts at default(Visibility), which is Visibility.Visible, until
        /// the constructor's switch assigns it.
        /// </summary>
        private string _displayName;
        private Visibility _apBlackLevel;
        private Visibility _apRedLevel;
        private Visibility _apOrangeLevel;
        private Visibility _apYellowLevel;
        private Visibility _apGreenLevel;

        public LevelViewModel(EAirPolicyEnum level)
        {
            DisplayName = ProbeInterfaceHelper.GetDisplayName(level);
            Level = level;

            // Hidden rather than Collapsed keeps the layout space of each unselected marker
            // reserved. Because the fields begin as Visible, the Visible assignment raises no
            // notification here, while each Hidden assignment does; for Red, only the other four
            // properties notify.
            switch (level)
            {
                case EAirPolicyEnum.Black:
                    ApBlackLevel = Visibility.Visible;
                    ApRedLevel = Visibility.Hidden;
                    ApOrangeLevel = Visibility.Hidden;
                    ApYellowLevel = Visibility.Hidden;
                    ApGreenLevel = Visibility.Hidden;
                    break;
                case EAirPolicyEnum.Red:
                    ApBlackLevel = Visibility.Hidden;
                    ApRedLevel = Visibility.Visible;
                    ApOrangeLevel = Visibility.Hidden;
                    ApYellowLevel = Visibility.Hidden;
                    ApGreenLevel = Visibility.Hidden;
                    break;
                case EAirPolicyEnum.Orange:
                    ApBlackLevel = Visibility.Hidden;
                    ApRedLevel = Visibility.Hidden;
                    ApOrangeLevel = Visibility.Visible;
                    ApYellowLevel = Visibility.Hidden;
                    ApGreenLevel = Visibility.Hidden;
                    break;               
                case EAirPolicyEnum.Yellow:
                    ApBlackLevel = Visibility.Hidden;
                    ApRedLevel = Visibility.Hidden;
                    ApOrangeLevel = Visibility.Hidden;
                    ApYellowLevel = Visibility.Visible;
                    ApGreenLevel = Visibility.Hidden;
                    break;
                case EAirPolicyEnum.Green:
                    ApBlackLevel = Visibility.Hidden;
                    ApRedLevel = Visibility.Hidden;
                    ApOrangeLevel = Visibility.Hidden;
                    ApYellowLevel = Visibility.Hidden;
                    ApGreenLevel = Visibility.Visible;
                    break;
                // Reached by any value outside the five named members, such as an integer cast to
                // EAirPolicyEnum, so no instance is created for it.
                default:
                    throw new ArgumentOutOfRangeException(nameof(level), level, null);
            }
        }

        /// <summary>
        /// Follows the same early-return pattern as the other four Visibility properties, so
        /// assigning the current value raises nothing.
        /// </summary>
        public Visibility ApBlackLevel
        {
            get => _apBlackLevel;
            set
            {
                if (value == _apBlackLevel) return;
                _apBlackLevel = value;
                NotifyOfPropertyChange(() => ApBlackLevel);
            }
        }

        public Visibility ApRedLevel
        {
            get => _apRedLevel;
            set
            {
                if (value == _apRedLevel) return;
                _apRedLevel = value;
                NotifyOfPropertyChange(() => ApRedLevel);
            }
        }

        public Visibility ApOrangeLevel
        {
            get => _apOrangeLevel;
            set
            {
                if (value == _apOrangeLevel) return;
                _apOrangeLevel = value;
                NotifyOfPropertyChange(() => ApOrangeLevel);
            }
        }

        public Visibility ApYellowLevel
        {
            get => _apYellowLevel;
            set
            {
                if (value == _apYellowLevel) return;
                _apYellowLevel = value;
                NotifyOfPropertyChange(() => ApYellowLevel);
            }
        }

        public Visibility ApGreenLevel
        {
            get => _apGreenLevel;
            set
            {
                if (value == _apGreenLevel) return;
                _apGreenLevel = value;
                NotifyOfPropertyChange(() => ApGreenLevel);
            }
        }

        /// <summary>
        /// Read-only after construction; ProbeDeviceViewModel passes SelectedLevel.Level as the
        /// Policy of the profile it opens.
        /// </summary>
        public EAirPolicyEnum Level { get; }

        /// <summary>
        /// The constructor sets this from ProbeInterfaceHelper.GetDisplayName, but it can be
        /// replaced later.
        /// </summary>
        public string DisplayName
        {
            get => _displayName;
            set
            {
                if (value == _displayName) return;
                _displayName = value;
                NotifyOfPropertyChange(() => DisplayName);
            }
        }
    }
}

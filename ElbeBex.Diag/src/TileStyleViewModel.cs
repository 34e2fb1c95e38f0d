/*
 * Holds the bindable look of one tile: border and background brushes, border thickness and corner
 * radius, content template, text alignment, rotation and label visibility. Every setter compares
 * the new value with the stored one first and raises PropertyChanged only when it differs.
 * Repeated assignments of the same value therefore cause no view refresh.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Caliburn.Micro;

namespace ElbeBex.Diag {
    public class TileStyleViewModel : PropertyChangedBase {
        private Brush _borderBrush;
        private Brush _background;
        private Thickness _borderThickness;
        private DataTemplate _dataTemplate;
        /// <summary>
        /// Text starts centred; every other field starts at its type default: null brushes and
        /// template, zero thickness, radius and rotation, and a hidden label.
        /// </summary>
        private HorizontalAlignment _textHorizontalAlignment = HorizontalAlignment.Center;
        private double _borderCornerRadius;
        private double _rotate;
        private bool _labelVisible;

        public Brush BorderBrush {
            get => _borderBrush;
            set {
                // The static Equals handles null on either side; assigning the same brush instance
                // again raises nothing.
                if (Equals(value, _borderBrush)) return;
                _borderBrush = value;
                NotifyOfPropertyChange(() => BorderBrush);
            }
        }

        public Brush Background {
            get => _background;
            set {
                if (Equals(value, _background)) return;
                _background = value;
                NotifyOfPropertyChange(() => Background);
            }
        }

        public Thickness BorderThickness {
            get => _borderThickness;
            set {
                // Thickness is a struct, so this compares all four sides by value.
                if (value.Equals(_borderThickness)) return;
                _borderThickness = value;
                NotifyOfPropertyChange(() => BorderThickness);
            }
        }

        public double BorderCornerRadius {
            get => _borderCornerRadius;
            set {
                // double.Equals treats NaN as equal to NaN, so setting NaN twice notifies only
                // once.
                if (value.Equals(_borderCornerRadius)) return;
                _borderCornerRadius = value;
                NotifyOfPropertyChange(() => BorderCornerRadius);
            }
        }

        public DataTemplate DataTemplate {
            get => _dataTemplate;
            set {
                // Reference types are compared through Equals, so setting the current template
                // again is ignored.
                if (Equals(value, _dataTemplate)) return;
                _dataTemplate = value;
                NotifyOfPropertyChange(() => DataTemplate);
            }
        }

        public HorizontalAlignment TextHorizontalAlignment {
            get => _textHorizontalAlignment;
            set {
                if (value == _textHorizontalAlignment) return;
                _textHorizontalAlignment = value;
                NotifyOfPropertyChange(() => TextHorizontalAlignment);
            }
        }

        public double Rotate {
            get => _rotate;
            set {
                // Same rule for rotation: an unchanged angle raises no notification.
                if (value.Equals(_rotate)) return;
                _rotate = value;
                NotifyOfPropertyChange(() => Rotate);
            }
        }

        public bool LabelVisible {
            get => _labelVisible;
            set {
                // Plain bool comparison: only a real toggle notifies the view.
                if (value == _labelVisible) return;
                _labelVisible = value;
                NotifyOfPropertyChange(() => LabelVisible);
            }
        }
    }
}

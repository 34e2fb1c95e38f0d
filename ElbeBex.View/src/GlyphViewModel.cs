/*
 * Holds what a GlyphView draws: a geometry, a brush, an opacity and a visibility, each raising
 * change notification. Update takes a Glyph, moves the work to the UI thread, picks a geometry by
 * the glyph's type, then shows the icon. A FillColor set on the loaded view replaces the glyph's
 * own colour, whichever of view load and update comes first.
 */
using System;
using System.Windows;
using Caliburn.Micro;
using Tormeno.Net.Desc.Attribute;
using NLog;

namespace ElbeBex.View
{
    public class GlyphViewModel : ViewAware
    {
        /// <summary>
        /// Hidden until the first non-null Glyph reaches InternalUpdate.
        /// </summary>
        private Visibility _visibility =  Visibility.Collapsed;
        private System.Windows.Media.Geometry _iconData;
        private double _opacity;
        private System.Windows.Media.Brush _iconBrush;
        private System.Windows.Media.Brush _colorFromView;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            
            // The view colour is remembered for later updates. It is applied now only when an
            // update has already set IconBrush; before that, InternalUpdate will pick it up.
            var gv = view as GlyphView;
            _colorFromView = gv?.FillColor;
            if (IconBrush != null && _colorFromView != null)
            {
                IconBrush = _colorFromView;
            }
        }

        public void Update(Glyph icon)
        {
            if (icon == null)
                return;

            // Property changes are raised on the UI thread, so Update may be called from any
            // thread.
            Execute.OnUIThread(() =>
            {
                InternalUpdate(icon);
            });
        }

        private void InternalUpdate(Glyph icon)
        {
            // Svg and Unknown keep the previous IconData, and an undefined enum value throws.
            switch (icon.Type)
            {
                case Glyph.eType.Preset:
                    FillPreset(icon);
                    break;
                case Glyph.eType.Xaml:
                    FillXaml(icon);
                    break;
                case Glyph.eType.Svg:
                case Glyph.eType.Unknown:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            Visibility = Visibility.Visible;
            IconBrush = _colorFromView ?? ParseColor(icon.Color);
            // Glyph opacity is on a 0 to 255 scale: 255 gives 1.0 and 128 gives about 0.502.
            Opacity = icon.Opacity / 255.0;
        }

        /// <summary>
        /// Tries BrushConverter first, then ColorConverter into a solid brush, swallowing each
        /// failure. A string that neither accepts yields black.
        /// </summary>
        private static System.Windows.Media.Brush ParseColor(string iconColor)
        {
            try
            {
                return (System.Windows.Media.Brush)(new System.Windows.Media.BrushConverter().ConvertFromString(iconColor));
            }
            catch (Exception)
            {
                
            }

            try
            {
                return new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(iconColor));
            }
            catch (Exception)
            {
                
            }

            return System.Windows.Media.Brushes.Black;
        }

        private void FillPreset(Glyph icon)
        {
            try
            {
                // Preset codes name application resources with hyphens turned into underscores, so
                // "a-b" looks up "a_b". A resource that is not a Geometry throws on the cast; the
                // error is logged and IconData stays unchanged.
                IconData = (System.Windows.Media.Geometry)Application.Current.Resources[icon.Code.Replace('-', '_')];
            }
            catch (Exception e)
            {
                Logger.Warn(e, $"Error to parse icon geomtery ({icon.Code}):{e.Message}");
            }
        }

        private void FillXaml(Glyph icon)
        {
            try
            {
                // Code holds path markup read by Geometry.Parse. Bad markup is logged and leaves
                // IconData unchanged.
                IconData = System.Windows.Media.Geometry.Parse(icon.Code);
            }
            catch (Exception e)
            {
                Logger.Warn(e, $"Error to parse icon geomtery ({icon.Code}):{e.Message}");
            }
        }

        public Visibility Visibility
        {
            get => _visibility;
            set
            {
                if (value == _visibility) return;
                _visibility = value;
                NotifyOfPropertyChange(() => Visibility);
            }
        }

        
        public double Opacity
        {
            get => _opacity;
            set
            {
                if (value.Equals(_opacity)) return;
                _opacity = value;
                NotifyOfPropertyChange(() => Opacity);
            }
        }

        public System.Windows.Media.Brush IconBrush
        {
            get => _iconBrush;
            set
            {
                if (Equals(value, _iconBrush)) return;
                _iconBrush = value;
                NotifyOfPropertyChange(() => IconBrush);
            }
        }

        public System.Windows.Media.Geometry IconData
        {
            get => _iconData;
            set
            {
                if (Equals(value, _iconData)) return;
                _iconData = value;
                NotifyOfPropertyChange(() => IconData);
            }
        }
    }
}

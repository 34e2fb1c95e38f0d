/*
 * Turns Lens style requests into WPF tile styles. A style name selects application resources keyed
 * "TileStyle_<name>_<part>", and validateStyle then overrides parts of that style with any
 * explicit fill, stroke, width, radius, alignment, rotation or label options. Colors move between
 * WPF Color and a uint that holds alpha in the low byte, and brush-style and alignment names are
 * parsed case-insensitively into enums. Every WPF object is created on the UI thread through
 * Execute.OnUIThread, and exceptions raised there are rethrown to the caller.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using Caliburn.Micro;
using Tormeno.Net.Desc.Attribute;

namespace ElbeBex.Diag
{
    public class LensStyleResolver : global::Tormeno.Net.Desc.DSL.Lens.iStyleResolver
    {
        /// <summary>
        /// makeDefaultStyle uses this style name, so it reads resources such as
        /// "TileStyle_Drawing_Background".
        /// </summary>
        private const string DefaultStyleName = "Drawing";

        /// <summary>
        /// resolveBrushStyle parses style names into these members, and SelectBrushOnUiThread
        /// builds one kind of brush for each member.
        /// </summary>
        public enum WellKnownBrushStyles
        {
            Empty,
            Solid,
            Dashed,
            Hatched,
            Crossed
        }

        public void makeDefaultStyle(global::Tormeno.Net.Desc.DSL.Lens.iViewOption result)
        {
            resolveStyle(DefaultStyleName, result);
        }

        public void resolveStyle(string style_name, global::Tormeno.Net.Desc.DSL.Lens.iViewOption result)
        {
            // Fill and stroke default to Solid, so validateStyle applies a plain color whenever a
            // color is given without a brush style.
            result.FillStyle = WellKnownBrushStyles.Solid;
            result.StrokeStyle = WellKnownBrushStyles.Solid;

            // Background and BorderBrush use FindResource, which throws if the resource is
            // missing. The other parts use TryFindResource and fall back to thickness 1, radius 0
            // and Stretch. DataTemplate can end up null.
            Execute.OnUIThread(() =>
            {
                result.Style = new TileStyleViewModel
                {
                    LabelVisible = true,
                    DataTemplate = (DataTemplate) Application.Current.TryFindResource("TileStyle_" + style_name),

                    Background = (Brush) Application.Current.FindResource("TileStyle_" + style_name + "_Background"),
                    BorderBrush =
                        (Brush) Application.Current.FindResource("TileStyle_" + style_name + "_BorderBrush"),
                    BorderThickness = (Thickness) (Application.Current.TryFindResource("TileStyle_" + style_name +
                                                                                    "_BorderThickness") ??
                                                   new Thickness(1)),
                    BorderCornerRadius =
                        (double) (Application.Current.TryFindResource("TileStyle_" + style_name +
                                                                   "_BorderCornerRadius") ??
                                  0.0),
                    TextHorizontalAlignment =
                        (HorizontalAlignment) (Application.Current.TryFindResource("TileStyle_" + style_name +
                                                                                "_TextHorizontalAlignment") ??
                                               HorizontalAlignment.Stretch)
                };
            });
        }

        public uint resolveColor(string color_name)
        {
            // Accepts named colors and hex strings. Text it cannot parse throws.
            var c = (Color) ColorConverter.ConvertFromString(color_name);

            // Alpha goes in bits 0–7, R in 8–15, G in 16–23 and B in 24–31. For example
            // "#FF102030" gives 0x302010FF. ConvertFromUInt reverses this packing.
            return c.A | ((uint) c.R << 8) | ((uint) c.G << 16) | ((uint) c.B << 24);
        }

        public object resolveBrushStyle(string brush_style_name)
        {
            // Matching ignores case, and a name that matches no member throws ArgumentException.
            return Enum.Parse(typeof(WellKnownBrushStyles), brush_style_name, true);
        }

        public object resolveTextAlign(string align_name)
        {
            return Enum.Parse(typeof(HorizontalAlignment), align_name, true);
        }

        public object resolveGlyph(string glyph_name)
        {
            return null;
        }

        public object makeGlyph(Glyph glyph_value, global::Tormeno.Net.Desc.DSL.Lens.iViewOption option)
        {
            return null;
        }

        public void validateStyle(global::Tormeno.Net.Desc.DSL.Lens.iViewOption option)
        {
            var style = (TileStyleViewModel) option.Style;
            
            // A brush is replaced only when both the style and the primary color are set.
            // Otherwise the brush from resources stays.
            if (option.FillStyle != null)
            {
                if (option.FillColor.HasValue)
                {
                    // The second fill color is optional. Hatched and Crossed brushes use it as
                    // their background.
                    style.Background = SelectBrush(
                        (WellKnownBrushStyles) option.FillStyle,
                        ConvertFromUInt(option.FillColor),
                        ConvertFromUInt(option.FillColor2));
                }
            }

            if (option.StrokeStyle != null)
            {
                if (option.StrokeColor.HasValue)
                {
                    style.BorderBrush = SelectBrush(
                        (WellKnownBrushStyles) option.StrokeStyle,
                        ConvertFromUInt(option.StrokeColor),
                        ConvertFromUInt(option.StrokeColor2));
                }
            }

            if (option.StrokeWidth.HasValue)
            {
                // The one width value is applied to all four sides of the border.
                style.BorderThickness = new Thickness(option.StrokeWidth.Value);
            }

            if (option.CornerRadius.HasValue)
            {
                style.BorderCornerRadius = option.CornerRadius.Value;
            }

            if (option.TextAlign != null)
            {
                style.TextHorizontalAlignment = (HorizontalAlignment) option.TextAlign;
            }

            if (option.RotateAngle.HasValue)
            {
                style.Rotate = option.RotateAngle.Value;
            }
            
            // Если свойство указано у текущего элемента, используем его
            if (option.LabelVisible.HasValue)
            {
                style.LabelVisible = option.LabelVisible.Value;
            }
        }

        /// <summary>
        /// The brush is built on the UI thread. An exception raised there is stored and rethrown on
        /// the calling thread, so the caller sees the failure.
        /// </summary>
        private Brush SelectBrush(WellKnownBrushStyles fillStyle, Color? color, Color? color2)
        {
            Brush result = null;
            Exception err = null;
            Execute.OnUIThread(() =>
            {
                try
                {
                    result = SelectBrushOnUiThread(fillStyle, color, color2);
                }
                catch (Exception ex)
                {
                    result = null;
                    err = ex;
                }
            });
            if (err != null)
                throw err;
            return result;
        }

        private static Brush SelectBrushOnUiThread(WellKnownBrushStyles fillStyle, Color? color, Color? color2)
        {
            Brush result;

            // Every style except Empty reads color.Value, so the callers pass a primary color only
            // after checking that it is set.
            switch (fillStyle)
            {
                case WellKnownBrushStyles.Empty:
                    result = new SolidColorBrush(Colors.Transparent);
                    break;
                case WellKnownBrushStyles.Solid:
                    result = new SolidColorBrush(color.Value);
                    break;
                case WellKnownBrushStyles.Dashed:
                    // The shared resource is cloned so that changing its color does not affect
                    // other tiles. Its Drawing must be a GeometryDrawing.
                    var drawingBrush = ((DrawingBrush) Application.Current.FindResource("TileDashedBrush"))?.Clone();
                    var geometryDrawing = (GeometryDrawing) drawingBrush.Drawing;
                    geometryDrawing.Brush = new SolidColorBrush(color.Value);

                    result = drawingBrush;
                    break;
                case WellKnownBrushStyles.Hatched:
                    var visualBrush = ((VisualBrush) Application.Current.FindResource("TileHatchedBrush"))?.Clone();
                    // Visual is not a Freezable, so Clone copies only the reference to it. Writing
                    // the Visual out as XAML and parsing it back gives a separate copy, whose
                    // stroke can then change without touching the shared resource.
                    visualBrush.Visual = (Visual) XamlReader.Parse(XamlWriter.Save(visualBrush.Visual));
                    var path = (Path) visualBrush.Visual;
                    path.Stroke = new SolidColorBrush(color.Value);
                    if (color2.HasValue)
                        path.Fill = new SolidColorBrush(color2.Value);
                    result = visualBrush;
                    break;
                case WellKnownBrushStyles.Crossed:
                    var crossBrush = ((VisualBrush) Application.Current.FindResource("TileCrossedBrush"))?.Clone();
                    var cardGrid = new Grid();
                    var brush = new SolidColorBrush(color.Value);
                    // The two diagonals of a 15×15 cell form an X. With absolute units, the brush
                    // repeats that cell every 15 units.
                    cardGrid.Children.Add(new Path
                    {
                        Data = (Geometry) new GeometryConverter().ConvertFromString("M 0 15 L 15 0"),
                        Stroke = brush
                    });
                    cardGrid.Children.Add(new Path
                    {
                        Data = (Geometry) new GeometryConverter().ConvertFromString("M 0 0 L 15 15"),
                        Stroke = brush
                    });
                    if (color2.HasValue) cardGrid.Background = new SolidColorBrush(color2.Value);
                    result = new VisualBrush(cardGrid)
                    {
                        TileMode = TileMode.Tile,
                        Viewport = new Rect(0, 0, 15, 15),
                        ViewportUnits = BrushMappingMode.Absolute,
                        Viewbox = new Rect(0, 0, 15, 15),
                        ViewboxUnits = BrushMappingMode.Absolute
                    };
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(fillStyle), fillStyle, null);
            }

            return result;
        }

        private Color? ConvertFromUInt(uint? o)
        {
            if (o == null)
                return null;

            // This undoes resolveColor's packing: the low byte is alpha, then R, G and B in the
            // higher bytes.
            byte A = (byte) ((o & 0xFF));
            byte R = (byte) ((o >> 8) & 0xFF);
            byte G = (byte) ((o >> 16) & 0xFF);
            byte B = (byte) ((o >> 24) & 0xFF);

            return Color.FromArgb(A, R, G, B);
        }
    }
}

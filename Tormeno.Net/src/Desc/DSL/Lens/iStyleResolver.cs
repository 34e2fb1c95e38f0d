/*
 * Turns style, color, brush style, text align and glyph names into values for an iViewOption.
 * Colors come back as uint, and the other lookups return object, so their concrete types depend on
 * the implementation.
 */
using Tormeno.Net.Desc.Attribute;

namespace Tormeno.Net.Desc.DSL.Lens
{
    public interface iStyleResolver
    {
        void makeDefaultStyle(iViewOption result);
        void resolveStyle(string style_name, iViewOption result);
        uint resolveColor(string color_name);
        object resolveBrushStyle(string brush_style_name);
        object resolveTextAlign(string align_name);
        object resolveGlyph(string glyph_name);
        /// <summary>
        /// Unlike resolveGlyph, it builds the glyph from a Glyph value together with the view
        /// options it will be drawn with.
        /// </summary>
        object makeGlyph(Glyph glyph_value,iViewOption option);

        void validateStyle(iViewOption option);
    }
}

/*
 * Declares the view modes and the visual options that a lens node carries for drawing.
 */
namespace Tormeno.Net.Desc.DSL.Lens
{
    /// <summary>
    /// None comes first, so a default eViewMode is None.
    /// </summary>
    public enum eViewMode
    {
        None, Top, Side, Front
    }


    public interface iViewOption
    {
        /// <summary>
        /// The options are nullable so that an unset option stays distinct from a real zero value,
        /// such as a black color or a width of 0.
        /// </summary>
        uint? StrokeColor { get; set; }
        uint? StrokeColor2 { get; set; }
        float? StrokeWidth { get; set; }
        /// <summary>
        /// StrokeStyle, FillStyle, Glyph, TextAlign and Style are typed as object, so only the code
        /// that sets them fixes their concrete type, and readers must cast them.
        /// </summary>
        object StrokeStyle { get; set; }
        float? CornerRadius { get; set; }        
        uint? FillColor { get; set; }
        uint? FillColor2 { get; set; }
        object FillStyle { get; set; }
        uint? GlyphColor { get; set; }
        float? GlyphSize { get; set; }
        object Glyph { get; set; }
        object TextAlign { get; set; }        
        float? RotateAngle { get; set; }
        bool? LabelVisible { get; set; }

        object Style { get; set; }

        /// <summary>
        /// Указывает, что параметры наследуются из верхнего слоя
        /// </summary>
        bool Inherited { get; set; }
    }

    

    
}

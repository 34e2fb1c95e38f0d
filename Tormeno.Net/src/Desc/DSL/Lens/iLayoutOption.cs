/*
 * Layout settings for a node, where Grid and Rect can be set and Size and Position are read-only.
 */
using Tormeno.Net.Libs;

namespace Tormeno.Net.Desc.DSL.Lens
{
    public interface iLayoutOption
    {
        iSize2 Grid { get; set; }
        iRect Rect { get; set; }

        iSize2 Size { get; }
        iPoint2 Position { get; }
    }
}

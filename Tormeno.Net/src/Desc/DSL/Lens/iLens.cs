/*
 * View over layers of LensNode objects. It exposes a viewport, position, size and a settable
 * scale, and it can center, shift, focus on a node or a rectangle, or show everything. It also
 * picks a node at a screen point and can enter a node's layer or go back.
 */
using Tormeno.Net.Libs;
using System.Collections.Generic;

namespace Tormeno.Net.Desc.DSL.Lens
{
    public interface iLens
    {
        Rect Viewport { get; }
        iPoint2 Position { get; }
        iSize2 Size { get; }
        double Scale { get; set; }

        /// <summary>
        /// Takes world coordinates, while select takes screen coordinates, so callers must not pass
        /// one kind where the other is expected.
        /// </summary>
        void center(int world_x, int world_y);
        void shift(int x,int y);
        void viewAll();
        void focus(LensNode node);
        void focus(iRect rect);
        LensNode select(int screen_x, int screen_y);
        void enter(LensNode node);
        void back();
        LensNode TopLayer { get; }
        IEnumerable<LensNode> Layers { get; }

        /// <summary>
        /// Takes no arguments, so a caller can use it after changing state that the lens reads.
        /// </summary>
        void invalidate();

    }
}

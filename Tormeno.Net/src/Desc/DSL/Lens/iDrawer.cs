/*
 * Drawing contract with startFrame and endFrame calls, a drawRect that gets the lens, the
 * rectangle and the node, and an event that carries two ints.
 */
using Tormeno.Net.Libs;
using System;

namespace Tormeno.Net.Desc.DSL.Lens
{
    public interface iDrawer
    {
        event Action<int, int> onSizeChanged;

        void startFrame();
        void drawRect(iLens lens, iRect rect, LensNode node);
        void endFrame();
    }

}

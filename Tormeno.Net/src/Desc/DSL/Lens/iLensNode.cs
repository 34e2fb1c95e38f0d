/*
 * Contract for a node in a lens view that can be drawn, selected, laid out and styled. It is
 * generic over its own node type: T must implement iLensNode<T>, and because T is covariant,
 * select can return that exact node type.
 */
using Tormeno.Net.Libs;

namespace Tormeno.Net.Desc.DSL.Lens
{
    public interface iLensNode<out T> : iBounded where T : iLensNode<T>
    {
        /// <summary>
        /// Has the same name and type as iBounded.AABB, so one public property in an implementing
        /// class serves both interfaces.
        /// </summary>
        iRect AABB { get; }
        iLayoutOption LayoutOption { get; }
        
        iViewOption ViewOption { get; }

        string FullName { get; }
        void draw(iLens lens, iDrawer drawer);

        /// <summary>
        /// Gets a point and a layer node and returns a T, which is the implementing node type
        /// rather than plain LensNode.
        /// </summary>
        T select(iPoint2 pnt, LensNode layer);

        string Layer { get; }
        EnumSet<eLensNodeFeature> Feature { get; }
        
        /// <summary>
        /// Полярные координаты ноды. Используется в круговой раскладке
        /// </summary>
        PolarPosition PolarPosition { get; set; }
    }

    /// <summary>
    /// The values are members of the EnumSet held in Feature, so a node can carry several of them
    /// at once.
    /// </summary>
    public enum eLensNodeFeature
    {
        Selected, Portal, TransparentNode
    }
}

/*
 * Gives children without a Rect successive 1×1 cells of the parent's grid, row by row: request k
 * gets column k % Grid.Width and row k / Grid.Width, so width 3 puts k = 4 at (1, 1).
 */
using Tormeno.Net.Libs;

namespace Tormeno.Net.Desc.DSL.Lens
	{
  public class LensValidator
		{
		public LensValidator(LensNode	n)
			{
			Node = n;
			}

		public LensNode	Node { get; private set; }

		public const int cMaxGridSize = 32;

		private int			childRectRequestCount = 0;

		public iRect generateChildRect()
			{
			var gs = Node == null ? new Size(3) : Node.LayoutOption.Grid;
			Rect rect = new Rect(childRectRequestCount % gs.Width, childRectRequestCount / gs.Width, 1, 1);
			childRectRequestCount++;
			return rect;
			}
		}
	}

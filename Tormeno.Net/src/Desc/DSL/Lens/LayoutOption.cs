/*
 * Holds a node's place and subdivision: Rect is its cell span inside the parent's grid, and Grid
 * is the column and row count offered to its children. Size and Position return the Rect object
 * itself, so writing through them changes Rect.
 */
using Tormeno.Net.Desc.DSL.Symbol;
using Tormeno.Net.Libs;
using Tormeno.Net.Desc.Attribute;

namespace Tormeno.Net.Desc.DSL.Lens
	{
	public class LayoutOption : iLayoutOption,iCloneable<LayoutOption>
		{
		public LayoutOption()
			{
			Rect	= new Rect(0, 0, 0, 0);
			Grid	= new Size(0);
			}

		public LayoutOption(iRect	rect)
			{
			Rect	= new Rect(rect);
			Grid	= new Size(0);
			}

		public LayoutOption(iRect rect, iSize2 subspace)
			{
			Rect	= new Rect(rect);
			Grid	= new Size(subspace);
			}

		public LayoutOption(int x, int y, int width, int height, int grid_width, int grid_height)
			{
			Rect	= new Rect(x, y, width, height);
			Grid	= new Size(grid_width, grid_height);
			}

		public iSize2	Grid { get; set; }
		public iSize2	Size => Rect;
		public iPoint2	Position => Rect;
		public iRect	Rect { get; set; }

		/// <summary>
		/// Builds new Rect and Size objects, so setters on the clone write into its own instances,
		/// not this one's.
		/// </summary>
		public LayoutOption clone()
			{
			return new LayoutOption
				{
				Rect	= new Rect(Rect),
				Grid	= new Size(Grid)
				};
			}

		public void setPosition(int x, int y)
			{
			Rect.X = x;
			Rect.Y = y;
			}

		public void setSize(int w, int h)
			{
			Rect.Width = w;
			Rect.Height = h;
			}
		}
	}

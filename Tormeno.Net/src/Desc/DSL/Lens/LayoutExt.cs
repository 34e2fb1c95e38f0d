using System;
using System.Linq;
using Tormeno.Net.Desc.DSL.Symbol;
using Tormeno.Net.Libs;

namespace Tormeno.Net.Desc.DSL.Lens
	{
	public static class LayoutExt
		{
		private static bool isSimilarLayer(LensNode parent, LensNode child)
			{
			return String.Equals(parent.Layer, child.Layer);
			}

		/// <summary>
		/// Three passes: measure bottom-up, rescale top-down to fill the space, then set positions
		/// top-down.
		/// </summary>
		public static void startTopLayout2(this LensNode n, ModelOption op)
			{
			var measure = topLayout2Measure(n, op);
			topLayout2Rescale(n, measure, op);
			topLayout2Position(n, 0, 0, op);
			}

		/// <summary>
		/// Снизу вверх оценим, максимально теортически достижимые размет.
		/// Правда на нижних отметках, это может оказаться допустимо - 1px, но это не значит, что и на верхних отметках - 1px
		/// В мере schema учитываем, что должен быть отступ позиционирования от границ и прокладка между to-topdown блоками.
		/// </summary>
		static Size2v topLayout2Measure(LensNode n,ModelOption op)
			{
			if (n.Childs.Count != 0)
				{
				int child_aabb_max_width = 0;
				int child_aabb_max_height = 0;

				foreach (var ch in n.Childs)
					{
					var child_contract = topLayout2Measure(ch, op);
					// Dividing by the child's span in cells gives the size one cell must have; the
					// largest over all children sets the uniform cell size.
					child_aabb_max_width = Math.Max(child_aabb_max_width, child_contract.Width/ch.LayoutOption.Rect.Width);    //ближайший контейнер решает
					child_aabb_max_height = Math.Max(child_aabb_max_height, child_contract.Height / ch.LayoutOption.Rect.Height);//ближайший контейнер решает
					}

				// Width = cell * columns + padding on both sides + spacing between columns, e.g.
				// cell 10, 3 columns, padding 4, spacing 2 gives 30 + 8 + 4 = 42.
				n.AABB = new Rect(child_aabb_max_width * n.LayoutOption.Grid.Width + op.Padding * 2 + (n.LayoutOption.Grid.Width - 1) * op.Spacing,
				child_aabb_max_height * n.LayoutOption.Grid.Height + op.Padding * 2	+ (n.LayoutOption.Grid.Height - 1) * op.Spacing);
				}
			else
				{
				n.AABB = new Rect(op.MinSize.Width,op.MinSize.Height);
				}

			return new Size2v(n.AABB);
			}

		/// <summary>
		/// Теперь мы знакам, какое нам выделили.
		/// И мы просто в границах увеличиваем пространство до такого, что каждый чайлд увеличивается "динамически(n.Width/chVirtual.Width)". 
		/// А также распределяем нужное место отступов и пр.
		/// </summary>
		static void topLayout2Rescale(LensNode n, Size2v space_size, ModelOption op)
			{
			//space_size - min размер пространства, которое передается.

			n.AABB.Width = space_size.Width;
			n.AABB.Height = space_size.Height;

			if (n.Childs.Count != 0)
				{
				//в эту сумму схема выше вложила все (xy-padding,spacing*xy-1,gridxy), а также гарантировала, что place корректно.
				int child_aabb_cell_width	= (n.AABB.Width  - 2 * op.Padding - (n.LayoutOption.Grid.Width - 1) * op.Spacing) / n.LayoutOption.Grid.Width;
				int child_aabb_cell_height	= (n.AABB.Height - 2 * op.Padding - (n.LayoutOption.Grid.Height - 1) * op.Spacing) / n.LayoutOption.Grid.Height;

				foreach (var ch in n.Childs)
					topLayout2Rescale(ch, new Size2v(child_aabb_cell_width*ch.LayoutOption.Rect.Width,child_aabb_cell_height*ch.LayoutOption.Rect.Height), op);
				}
			}

		/// <summary>
		/// Очень просто - нисходящим от 0 выставляем позиции.
		/// </summary>
		static void topLayout2Position(LensNode n,int x, int y, ModelOption op)
			{
			n.AABB.X = x;
			n.AABB.Y = y;

			if (n.Childs.Count != 0)
				{
				int child_aabb_cell_width = (n.AABB.Width - 2 * op.Padding - (n.LayoutOption.Grid.Width - 1) * op.Spacing) / n.LayoutOption.Grid.Width;
				int child_aabb_cell_height = (n.AABB.Height - 2 * op.Padding - (n.LayoutOption.Grid.Height - 1) * op.Spacing) / n.LayoutOption.Grid.Height;

				foreach (var ch in n.Childs)
					{
					int chx = x + op.Padding + child_aabb_cell_width * ch.LayoutOption.Rect.X + ch.LayoutOption.Rect.X*op.Spacing;
					// Only the top padding is scaled by TopDownPaddingRation; the left offset uses
					// plain padding.
					int chy = y + (int)(op.Padding* op.TopDownPaddingRation) + child_aabb_cell_height * ch.LayoutOption.Rect.Y + ch.LayoutOption.Rect.Y * op.Spacing;

					topLayout2Position(ch, chx, chy, op);

					// Marks this node as a portal when any child lies in another layer.
					if(!isSimilarLayer(n, ch))
						n.Feature.add(eLensNodeFeature.Portal);
					}
				}
			}

		public static void startFrontLayout(this LensNode n, ModelOption op)
			{
			var measure=frontLayout(n, 0, 0, op);
			n.AABB = new Rect(0,0,measure.Width,measure.Height);
			}

		static Size2v frontLayout(LensNode n, int x, int y, ModelOption op)
			{
			if (n.Childs.Count == 0)
				{
				n.AABB = new Rect(x, y, op.MinSize.Width,op.MinSize.Height);
				return new Size2v(op.MinSize);
				}
			//смысл в том, что бы собирать от left к right чайлды, а также считать родительский размер.
			//как мерять? - сначала ищем, что без left-right родительское измерение не превышает обще-выделяемое пространство.
			//теперь позиция каждого элемента = x+ sum_before_sizes_plus_spacing
			//по вертикали первый всегда в центре. поэтому не трогается.

			int right = 0;
			// Children are placed one row below the parent's minimum height plus double spacing;
			// the parent's returned size covers only the row of children, not their own subtrees'
			// depth.
			int bottom = op.MinSize.Height;

			foreach (var ch in n.Childs)
				{
				//самое главное - левый край откладываем, но правый край не выглашаем, а только собираем и записываем в результат
				var chsize = frontLayout(ch, x+right, y + op.Spacing*2+bottom, op);	//если левый край больше - плохо

				right += chsize.Width+op.Spacing;
				}
			right	-= op.Spacing;	//последний отступ не нужен

			n.AABB = new Rect(x,y,right,bottom);
			return new Size2v(right,bottom);
			}

		public static void startSideLayout(this LensNode n, ModelOption op)
			{
			var measure = sideLayout(n, 0, 0, op);
			n.AABB = new Rect(0, 0, measure.Width, measure.Height);
			}

		static Size2v sideLayout(LensNode n, int x, int y, ModelOption op)
			{
			if (n.Childs.Count == 0)
				{
				n.AABB = new Rect(x, y, op.MinSize.Width, op.MinSize.Height);
				return new Size2v(op.MinSize);
				}
			//смысл в том, что бы собирать от left к right чайлды, а также считать родительский размер.
			//как мерять? - сначала ищем, что без left-right родительское измерение не превышает обще-выделяемое пространство.
			//теперь позиция каждого элемента = x+ sum_before_sizes_plus_spacing
			//по вертикали первый всегда в центре. поэтому не трогается.

			int right	=0;
			int bottom	=op.MinSize.Height;

			foreach (var ch in n.Childs)
				{
				//самое главное - левый край откладываем, но правый край не выглашаем, а только собираем и записываем в результат
				var chsize = sideLayout(ch, x + op.Spacing * 2 + bottom, y + right, op);	//если левый край больше - плохо
				right		+= chsize.Height+op.Spacing;
				}
			right	-= op.Spacing;	//последний отступ не нужен

			// Width and height come out swapped relative to frontLayout, giving bottom as width
			// and the stacked length as height.
			n.AABB = new Rect(x, y, bottom, right);
			return new Size2v(bottom, right);
			}
		}
	}

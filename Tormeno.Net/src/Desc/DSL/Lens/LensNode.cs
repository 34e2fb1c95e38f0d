/*
 * Carries one DSL symbol into the tree that the lens draws. init must run first: it stores Model,
 * reads layout and style attributes from the symbol's type, resolves styles, and recurses so a
 * parent is styled before its children. validate then settles each node's Grid and its Rect in the
 * parent's grid, which the layout passes turn into AABB. draw and select walk the same tree,
 * branching on Model.ViewMode, and in top view they can skip children whose Layer differs from
 * their parent's.
 */
using System;
using System.Collections.Generic;
using Tormeno.Net.Desc.DSL.Symbol;
using Tormeno.Net.Desc.Attribute;
using Tormeno.Net.Libs;
using Tormeno.UDDB;
using Attribute = Tormeno.UDDB.Attribute;

namespace Tormeno.Net.Desc.DSL.Lens
	{
	/// <summary>
	/// Класс для удобного хранения информации по объетам в DSL файл евидении LENS.
	/// Основное назначения LensNode - быть транзитом для объектов языка DSL в целевые объекты для графического представления.
	/// </summary>
	public class LensNode : SymbolInstanceBase<LensNode>, iLensNode<LensNode>, iBounded
		{
		#region Fields

		/// <summary>
		/// Название атрибута для определения имени слоя по умал.
		/// </summary>
		public const string cLayerName = "layer";

		/// <summary>
		/// Null until Layer first reads it or a caller sets it; after that the stored value is
		/// returned without another context lookup.
		/// </summary>
		private string layer_name;

		/// <summary>
		/// Вычисляется при первом запросе
		/// и записывается в этот параметр.
		/// </summary>
		private string full_name;

		private readonly List<LensNode>	items = new List<LensNode>();

		/// <summary>
		/// Задача расстановки объекта
		/// </summary>
		private readonly LayoutOption	layout_option = new LayoutOption();

		/// <summary>
		/// Стиль представления объекта
		/// </summary>
		private readonly ViewOption		view_option = new ViewOption();

		#endregion

		#region Constructor

		/// <param name="type">
		///		LensType
		///		LensTypeCase
		///		</param>
		public LensNode(iSymbolNode type) : base(type)
			{
			// Starts with no features set; the top layout adds Portal when a child's Layer differs
			// from this node's.
			Feature = new EnumSet<eLensNodeFeature>(0ul);
			}

		#endregion

		#region iLensLayout

		/// <summary>
		/// Set only by init; draw, select and their helpers read Model.ViewMode and Model.Options,
		/// so they need init to have run.
		/// </summary>
		public Model Model { get; private set; }
		public EnumSet<eLensNodeFeature> Feature { get; private set; }
		public PolarPosition PolarPosition { get; set; }

		public iLayoutOption	LayoutOption	=> layout_option;
		public iViewOption		ViewOption		=> view_option;

		#endregion

		#region iLensNode

		/// <summary>
		/// Built once with '.' as separator and cached; later calls return the cached string even
		/// if names change afterwards.
		/// </summary>
		public string FullName
			{
			get
				{
				if (full_name != null)
					return full_name;

				return full_name = this.getFullName('.');
				}
			}

		public iRect	AABB	{ get; set; }

		/// <summary>
		/// Для определения слоя используется:
		/// атрибут LENS.LAYER(имя)
		/// атрибут BINDING.LAYER(имя)
		/// в streamlens есть просмотр таких привязок [ТОЛЬКО в сторону предков - платформа, тип, категория объекта] в глобальном просмотре цепей
		/// Имейте в виду: имя указывается не у прямого слоя объекта, а у его чайлда. 
		/// Т.е. очень нюанасное поведение.
		/// Возможно в эстетических целах когда то по другому будет работать. 
		/// А пока так.
		/// </summary>
		public string	Layer
			{
			// Looks up the 'layer' value in Context only while no name is stored; when the lookup
			// fails the node falls back to 'default', so all nodes without a layer value share one
			// layer and compare equal in checkLayer.
			get
				{
				if (layer_name == null && !Context.tryGet(cLayerName,out layer_name))
					layer_name = "default";

				return layer_name;
				}
			set { layer_name = value; }
			}

		/// <summary>
		/// Returns the first child, in Childs order, whose Layer differs from this node's, or null
		/// when all children share its layer or there are none.
		/// </summary>
		public LensNode openPortal()
			{
			foreach (var ch in Childs)
				{
				if (ch.Layer != Layer)
					return ch;
				}

			return null;
			}


		#endregion

		#region Drawing

		/// <summary>
		/// Top view honours layer splitting; any other ViewMode value draws the side view, which
		/// ignores layers.
		/// </summary>
		public void draw(iLens lens, iDrawer drawer)
			{
			if (Model.ViewMode == eViewMode.Top)
				drawTopView(lens, drawer);
			else
				drawSideView(lens, drawer);
			}

		/// <summary>
		/// Draws this node's rectangle before its children, so children paint over it. With
		/// SplitByLayerOnRender each child is filtered by checkLayer against the same lens.TopLayer
		/// at every depth, so a skipped child hides its whole subtree.
		/// </summary>
		private void drawTopView(iLens lens, iDrawer drawer)
			{
			drawer.drawRect(lens, lens.world2screen(AABB), this);
			
			foreach (var ch in Childs)
				{
				if (Model.Options.SplitByLayerOnRender)
					{
					if (checkLayer(ch, lens.TopLayer))
						ch.drawTopView(lens, drawer);
					}
				else
					{
					ch.drawTopView(lens, drawer);
					}
				}
			}

		private void drawSideView(iLens lens, iDrawer drawer)
			{
			drawer.drawRect(lens, lens.world2screen(AABB), this);

			foreach (var ch in Childs)
			ch.drawSideView(lens, drawer);
			}

		/// <summary>
		/// Покажет подходит ли переданный слой для отрисовки непосредственного чайлда.
		/// </summary>
		private bool checkLayer(LensNode child, LensNode layer)
			{
			// A child passes when it shares this node's layer, or when this node is the chosen
			// layer node, whose direct children are then all shown even if they start another
			// layer. Example: with this 'default' node as TopLayer, its child on layer B is drawn;
			// one level down, that child's own children must be on layer B.
			return String.Equals(Layer, child.Layer) || layer == this;
			}

		#endregion

		public LensNode select(iPoint2 pnt, LensNode layer)
			{
			if (Model.ViewMode == eViewMode.Top)
				return selectTopView(pnt,layer);
			else
				return selectSideView(pnt);
			}

		/// <summary>
		/// Returns null when the point is outside this node, otherwise this node or the hit
		/// descendant with the greatest getLevel(). Children are filtered as in drawTopView but
		/// against the layer argument. Since level starts at 0, a hit replaces this node only if
		/// its level is above 0, and on equal levels the earlier child wins.
		/// </summary>
		public LensNode selectTopView(iPoint2 pnt, LensNode layer)
			{
			if (!AABB.isContains(pnt))
				return null;

			LensNode ret = this;
			int level = 0;
			foreach (var ch in Childs)
				{
				if (!Model.Options.SplitByLayerOnRender || checkLayer(ch, layer))
					{
					var sel = ch.selectTopView(pnt, layer);
					if (sel != null)
						{
						int ln = sel.getLevel();
						if (level < ln)
							{
							level = ln;
							ret	  = sel;
							}
						}
					}
				}

			return ret;
			}

		/// <summary>
		/// Checks this node before its children and returns it on a hit, so a containing ancestor
		/// wins over a descendant; children are searched only when the point is outside this node,
		/// and the first hit in Childs order is returned.
		/// </summary>
		public LensNode selectSideView(iPoint2 pnt)
			{
			if (AABB.isContains(pnt))
				return this;

			foreach (var ch in Childs)
				{
				var sel = ch.selectSideView(pnt);
				if (sel != null)
					return sel;
				}

			return null;
			}


		#region Building

		/// <summary>
		/// Model and this node's own style are set before recursing, because initStyle on a child
		/// reads Parent.ViewOption, which must already be loaded and resolved.
		/// </summary>
		public void init(Model mdl)
			{
			Model = mdl;
			load(mdl.ExceptionLog);
			initStyle(mdl.StyleResolver, mdl.ExceptionLog);

			foreach (var ch in Childs)
				ch.init(mdl);
			}

		/// <summary>
		/// Оперделим дополнительные параметры
		/// - размер сетки
		/// - расчетные координаты и размер для узлов где нет специальных указаний
		/// </summary>
		public void validate(LensValidator context, iExceptionLog<Exception> dst)
			{
			// Grid is settled before the children are validated, since generateChildRect and each
			// child's polar placement read it. A missing or empty grid is first taken from the
			// children's furthest Right and Bottom.
			if (LayoutOption.Grid == null || LayoutOption.Grid.isEmpty()) //попытка определить кол-во клеток исходя из max(position+size)
				{
				LayoutOption.Grid = getMaxChildSize(this);
				if (LayoutOption.Grid.isEmpty()) //ну тут вариативность моделей
					{
					// Fallback when the children give no extent: nn = floor(sqrt(count + 1))
					// columns and count / nn rounded up by +0.999 rows. Example: 5 children give
					// nn = 2 and 2.5 + 0.999 → 3, a 2×3 grid; 0 children give 1×0, raised to 1×1
					// below.
					int nn	= (int)Math.Sqrt(Childs.Count + 1);
					LayoutOption.Grid = new Size(nn, (int)(Childs.Count / (double)nn + 0.999));
					}
				}

			// Zero columns or rows are raised to 1, since the layout passes divide the inner width
			// and height by Grid.Width and Grid.Height.
			if (LayoutOption.Grid.Width == 0)
				LayoutOption.Grid.Width = 1;
			if (LayoutOption.Grid.Height == 0)
				LayoutOption.Grid.Height = 1;

			// One validator per parent, so its counter gives each child without a Rect the next
			// cell of this node's grid, in Childs order.
			LensValidator chContext = new LensValidator(this);
			foreach (var ch in Childs)
				ch.validate(chContext, dst);

			// A null Rect gets the next generated 1×1 cell; an empty one keeps its X and Y but
			// becomes 1×1.
			if (LayoutOption.Rect == null)
				LayoutOption.Rect = context.generateChildRect();
			else if (LayoutOption.Rect.isEmpty())
				{
				LayoutOption.Rect.Width  = 1;
				LayoutOption.Rect.Height = 1;
				}

			// Polar placement overrides X and Y: Phi is in degrees and negated so positive angles
			// lower Y, and the node is centred on that point and then restricted to the parent
			// grid. Example: parent grid 4×4, Radius 1, Phi 90, size 1×1: nx ≈ 2, ny = 2 − 1 = 1,
			// so X = (int)1.5 = 1, Y = (int)0.5 = 0.
			if (PolarPosition != null && Parent != null)
				{
				var parWidth = Parent.LayoutOption.Grid.Width;
				var parHeight = Parent.LayoutOption.Grid.Height;
				double ang = -PolarPosition.Phi/180.0*Math.PI;
				var nx = parWidth / 2.0 + Math.Cos(ang) * PolarPosition.Radius;
				var ny = parHeight / 2.0 + Math.Sin(ang) * PolarPosition.Radius;

				LayoutOption.Position.X = (int)(nx - LayoutOption.Size.Width / 2.0);
				LayoutOption.Position.Y = (int)(ny - LayoutOption.Size.Height / 2.0);

				LayoutOption.Rect.restrict(Parent.LayoutOption.Grid);
				}

			// A rect outside the parent's grid is only logged to dst; validation goes on and the
			// rect is kept.
			if (Parent != null)
				{
				if (LayoutOption.Rect.Left < 0 || LayoutOption.Rect.Top < 0
					|| LayoutOption.Rect.Right > Parent.LayoutOption.Grid.Width
					|| LayoutOption.Rect.Bottom > Parent.LayoutOption.Grid.Height
					)
					dst.addException(new Exception($"Объект LensNode c именем {Name} имеет некорретные координаты/размер - {LayoutOption.Rect}"));
				}
			}

		/// <summary>
		/// Grows aabb_result by this node's AABB and each descendant's; a node whose AABB is null
		/// is skipped together with its whole subtree.
		/// </summary>
		public void getAABBOfAllDescendants(iRect aabb_result)
			{
			if (AABB == null)
				return;

			aabb_result.insert(AABB);
			foreach (var ch in Childs)
				ch.getAABBOfAllDescendants(aabb_result);
			}

		#region Loads

		/// <summary>
		/// Загрузка аннотаций для графиков.
		/// </summary>
		private void load(iExceptionLog<Exception> ex)
			{
			// Each attribute is offered to the parsers in turn and the first that accepts it ends
			// its handling. A throw is logged and the loop moves to the next attribute, so one bad
			// attribute does not stop the rest; later attributes overwrite earlier ones for the
			// same fields.
			foreach (var attr in Type.Attributes)
				{
				try
					{
						if (LayoutPositionAttr.tryApply(attr,
							(int x, int y) =>
								{
								// Position is the Rect object, so this writes layout_option.Rect.
								layout_option.Position.X = x;
								layout_option.Position.Y = y;
								}))
								continue;

						if (LayoutSizeAttr.tryApply(attr,
							(int w, int h) =>
								{
								layout_option.Size.Width = w;
								layout_option.Size.Height = h;
								}))
								continue;

						if (LayoutRectAttr.tryApply(attr,
							(int x, int y, int w, int h, Tuple<float, float> pp) =>
								{
								layout_option.Rect.X		= x;
								layout_option.Rect.Y		= y;
								layout_option.Rect.Width	= w;
								layout_option.Rect.Height	= h;

								// A polar position is made only when the rect attribute carried
								// one; otherwise any earlier PolarPosition is kept.
								if (pp != null)
									{
									PolarPosition = new PolarPosition
										{
										Radius	= pp.Item1,
										Phi		= pp.Item2
										};
									}
								}))
								continue;

						if (LayoutGridAttr.tryApply(attr,
							(int w, int h) =>
								{
								layout_option.Grid.Width = w;
								layout_option.Grid.Height = h;
								}))
								continue;

						if (LensStyleAttr.tryApply(attr,
							(string style, string color, string color2,
								string glyph, string glyphcolor,
								string fillstyle, string strokecolor, string strokecolor2, string strokestyle,
								string textalign,
								float? angle, float? cornerradius,
								bool? label_visible,
								bool local) =>
								{
								view_option.FillColorName	= color;
								view_option.FillColorName2	= color2;
								view_option.StyleName		= style;
								view_option.GlyphName		= glyph;
								view_option.GlyphColorName	= glyphcolor;
								view_option.FillStyleName	= fillstyle;
								view_option.StrokeColorName	= strokecolor;
								view_option.StrokeColorName2= strokecolor2;
								view_option.StrokeStyleName	= strokestyle;
								view_option.TextAlignName	= textalign;
								view_option.RotateAngle		= angle;
								view_option.CornerRadius	= cornerradius;
								view_option.LabelVisible	= label_visible;
								// A local style stops children from inheriting it, since initStyle
								// checks the parent's Inherited flag.
								view_option.Inherited		= !local;
								}))
								continue;

						if (GlyphExtension.tryApply(attr,
							(Glyph glyph) =>
								{
								view_option.GlyphValue = glyph;
								}))
								continue;
					}
				catch (Exception e)
					{
					ex.addException(new Exception($"Исключение при загрузке объекта LensNode({FullName}).", e));
					}
				}
			}

		/// <summary>
		/// Fed by each child's Right and Bottom through Size.insert; with no children sz stays a
		/// new Size().
		/// </summary>
		private iSize2 getMaxChildSize(LensNode n)
			{
			Size sz = new Size();
			foreach (var ch in n.Childs)
				{
				var rect = ch.LayoutOption.Rect;
				sz.insert(rect.Right, rect.Bottom);
				}
			return sz;
			}

		/// <summary>
		/// Inheritance runs first: under an inheriting parent, a node with no view options shares
		/// the parent's resolved Style object and returns before any resolving, while a node with
		/// options but no StyleName copies the parent's unset names and goes on. Each later step
		/// has its own try, so one bad value is logged and the others are still resolved.
		/// </summary>
		private void initStyle(iStyleResolver resolver, iExceptionLog<Exception> ex)
			{
			if (Parent != null && Parent.ViewOption.Inherited)
				{
				if (view_option.Empty)
					{
					view_option.Style = Parent.ViewOption.Style;
					return;
					}
				else if (view_option.StyleName == null)
					view_option.inherit(Parent.view_option);
				}
			if (resolver == null)
				return;


			try
				{
				// An empty name or 'default' asks for the default style; other names go to
				// resolveStyle.
				if (String.IsNullOrEmpty(view_option.StyleName) || view_option.StyleName == "default")
					resolver.makeDefaultStyle(view_option);
				else
					resolver.resolveStyle(view_option.StyleName,view_option);
				}
			catch (Exception e)
				{
				ex.addException(new Exception(makeStyleExceptionMessage("Style",view_option.StyleName),e));
				}

			try
				{
				if (!String.IsNullOrEmpty(view_option.FillColorName))
					view_option.FillColor = resolver.resolveColor(view_option.FillColorName);
				}
			catch (Exception e)
				{
				ex.addException(new Exception(makeStyleExceptionMessage("FillColor", view_option.FillColorName), e));
				}

			try
				{
				if (!String.IsNullOrEmpty(view_option.FillColorName2))
					view_option.FillColor2 = resolver.resolveColor(view_option.FillColorName2);
				}
			catch (Exception e)
				{
				ex.addException(new Exception(makeStyleExceptionMessage("FillColor2", view_option.FillColorName2), e));
				}

			try
				{
				if (!String.IsNullOrEmpty(view_option.FillStyleName))
					view_option.FillStyle = resolver.resolveBrushStyle(view_option.FillStyleName);
				}
			catch (Exception e)
				{
				ex.addException(new Exception(makeStyleExceptionMessage("FillStyle", view_option.FillStyleName), e));
				}

			try
				{
				if (!String.IsNullOrEmpty(view_option.StrokeStyleName))
					view_option.StrokeStyle = resolver.resolveBrushStyle(view_option.StrokeStyleName);
				}
			catch (Exception e)
				{
				ex.addException(new Exception(makeStyleExceptionMessage("StrokeStyle", view_option.StrokeStyleName), e));
				}

			try
				{
				if (!String.IsNullOrEmpty(view_option.StrokeColorName))
					view_option.StrokeColor = resolver.resolveColor(view_option.StrokeColorName);
				}
			catch (Exception e)
				{
				ex.addException(new Exception(makeStyleExceptionMessage("StrokeColor", view_option.StrokeColorName), e));
				}

			try
				{
				if (!String.IsNullOrEmpty(view_option.StrokeColorName2))
					view_option.StrokeColor2 = resolver.resolveColor(view_option.StrokeColorName2);
				}
			catch (Exception e)
				{
				ex.addException(new Exception(makeStyleExceptionMessage("StrokeColor2", view_option.StrokeColorName2), e));
				}

			try
				{
				if (!String.IsNullOrEmpty(view_option.GlyphColorName))
					view_option.GlyphColor = resolver.resolveColor(view_option.GlyphColorName);
				}
			catch (Exception e)
				{
				ex.addException(new Exception(makeStyleExceptionMessage("GlyphColor", view_option.GlyphColorName), e));
				}

			try
				{
				// GlyphValue is turned into a glyph here, but a GlyphName resolved in the next
				// step replaces it.
				if (view_option.GlyphValue != null)
					view_option.Glyph = resolver.makeGlyph(view_option.GlyphValue, view_option);
				}
			catch(Exception e)
				{
				ex.addException(new Exception(makeStyleExceptionMessage("GlyphValue", view_option.GlyphValue.Code),e));
				}

			try
				{
				if (!String.IsNullOrEmpty(view_option.GlyphName))
					view_option.Glyph = resolver.resolveGlyph(view_option.GlyphName);
				}
			catch (Exception e)
				{
				ex.addException(new Exception(makeStyleExceptionMessage("GlyphName", view_option.GlyphName), e));
				}

			try
				{
				if (!String.IsNullOrEmpty(view_option.TextAlignName))
					view_option.TextAlign = resolver.resolveTextAlign(view_option.TextAlignName);
				}
			catch (Exception e)
				{
				ex.addException(new Exception(makeStyleExceptionMessage("TextAlignName", view_option.TextAlignName), e));
				}

			// Runs after every property has been resolved or its failure logged.
			try
				{
				resolver.validateStyle(view_option);
				}
			catch (Exception e)
				{
				ex.addException(new Exception($"Исключение при валидации стиля для объекта LensNode({FullName})", e));
				}
			}

		/// <summary>
		/// Shared text for the per-property failures, naming the node by FullName, the property and
		/// the rejected value.
		/// </summary>
		private string makeStyleExceptionMessage(string prop, string val)
			{
			return $"Исключение при разборе стилей объекта LensNode({FullName}). Некорректное значение параметра '{prop}':{val}.";
			}

		#endregion

		#endregion
		}
	}

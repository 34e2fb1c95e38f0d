/*
 * Holds a node's style twice: as names read from attributes (the public fields and GlyphValue) and
 * as resolved values (the properties), which LensNode.initStyle fills from the names through a
 * style resolver. inherit copies only the names and nullable values this instance lacks, and Empty
 * tells initStyle whether the node set anything of its own.
 */
using System;
using Tormeno.Net.Desc.Attribute;

namespace Tormeno.Net.Desc.DSL.Lens
	{
	public class ViewOption : iViewOption
		{
		public string StyleName;
		public string	StrokeColorName;
		public string	StrokeColorName2;
		public string	StrokeStyleName;
		public string	FillColorName;
		public string FillColorName2;
		public string FillStyleName;
		public string GlyphColorName;
		public string GlyphName;
		public string TextAlignName;

		/// <summary>
		/// Inheritance is on unless a style attribute marks it local.
		/// </summary>
		public ViewOption()
			{
			Inherited = true;
			}

		public Glyph	GlyphValue { get; set; }

		/// <summary>
		/// Напрямую переносим данные. Без всякого клонирования, потому как эти штуки неизменны.
		/// </summary>
		/// <param name="op"></param>
		public void inherit(ViewOption op)
			{
			inherit(ref StyleName			, op.StyleName);
			inherit(ref StrokeColorName		, op.StrokeColorName);
			inherit(ref StrokeColorName2	, op.StrokeColorName2);
			inherit(ref StrokeStyleName		, op.StrokeStyleName);
			inherit(ref FillColorName		, op.FillColorName);
			inherit(ref FillColorName2		, op.FillColorName2);
			inherit(ref FillStyleName		, op.FillStyleName);
			inherit(ref GlyphColorName		, op.GlyphColorName);
			inherit(ref GlyphName			, op.GlyphName);
			inherit(ref TextAlignName		, op.TextAlignName);
			if (!CornerRadius.HasValue)
				CornerRadius = op.CornerRadius;
			if (!RotateAngle.HasValue)
				RotateAngle = op.RotateAngle;
			if (GlyphValue == null)
				GlyphValue = op.GlyphValue;
			}

		/// <summary>
		/// An empty string counts as unset, the same as null.
		/// </summary>
		private void inherit(ref string dst, string src)
			{
			if (String.IsNullOrEmpty(dst))   
				dst = src;
			}


		#region iViewLayout

		public bool				Inherited { get; set; }
		public uint? StrokeColor { get; set; }
		public uint? StrokeColor2 { get; set; }
		public float? StrokeWidth { get; set; }
		public object StrokeStyle { get; set; }
		public float? CornerRadius { get; set; }
		public uint? FillColor { get; set; }
		public uint? FillColor2 { get; set; }
		public object FillStyle { get; set; }
		public uint? GlyphColor { get; set; }
		public float? GlyphSize { get; set; }
		public object Glyph { get; set; }
		public object TextAlign { get; set; }
		public float? RotateAngle { get; set; }
		public bool? LabelVisible { get; set; }
		public object Style { get; set; }

		#endregion

		/// <summary>
		/// True only when no name, glyph, angle, corner radius, label flag or text alignment is
		/// set; initStyle then shares the parent's Style instead of resolving.
		/// </summary>
		public bool Empty	=> StyleName == null
							&& StrokeColorName == null && StrokeColorName2 == null && StrokeStyleName == null
							&& FillColorName == null && FillColorName2 == null && FillStyleName == null
							&& GlyphColorName == null && GlyphName == null && GlyphValue == null
							&& RotateAngle == null && CornerRadius == null && LabelVisible == null && TextAlign == null;
		}
	}

using System;

namespace Tormeno.Net.Libs
{
	/// <summary>
	/// Rectangle by position (X, Y = Left, Top) and size; Right and Bottom are X + Width and
	/// Y + Height (setting them moves that edge).
	/// </summary>
	public class Rect : iRect
	{
		public Rect() { }
		public Rect(int width, int height) : this(0, 0, width, height) { }
		public Rect(int x, int y, int width, int height)
		{
			X = x; Y = y; Width = width; Height = height;
		}
		public Rect(iRect r) : this(r.X, r.Y, r.Width, r.Height) { }

		public int X { get; set; }
		public int Y { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }

		public int Left { get { return X; } set { Width += X - value; X = value; } }
		public int Top { get { return Y; } set { Height += Y - value; Y = value; } }
		public int Right { get { return X + Width; } set { Width = value - X; } }
		public int Bottom { get { return Y + Height; } set { Height = value - Y; } }

		public override string ToString() { return string.Format("x:{0}, y:{1}, w:{2}, h:{3}", X, Y, Width, Height); }
	}

	public static class RectStuff
	{
		/// <summary>
		/// Grows self to hold r too.
		/// </summary>
		public static void insert(this iRect self, iRect r)
		{
			int l = Math.Min(self.X, r.X), t = Math.Min(self.Y, r.Y);
			int rr = Math.Max(self.X + self.Width, r.X + r.Width), b = Math.Max(self.Y + self.Height, r.Y + r.Height);
			self.X = l; self.Y = t; self.Width = rr - l; self.Height = b - t;
		}

		public static bool isContains(this iRect self, iPoint2 p)
		{
			return isContains(self, p.X, p.Y);
		}

		public static bool isContains(this iRect self, int x, int y)
		{
			return x >= self.X && x < self.X + self.Width && y >= self.Y && y < self.Y + self.Height;
		}

		/// <summary>
		/// Moves self inside r (keeping its size), then cuts what still sticks out.
		/// </summary>
		public static void restrict(this iRect self, iRect r)
		{
			if (self.X + self.Width > r.X + r.Width) self.X = r.X + r.Width - self.Width;
			if (self.Y + self.Height > r.Y + r.Height) self.Y = r.Y + r.Height - self.Height;
			if (self.X < r.X) self.X = r.X;
			if (self.Y < r.Y) self.Y = r.Y;
			self.Width = Math.Min(self.Width, r.X + r.Width - self.X);
			self.Height = Math.Min(self.Height, r.Y + r.Height - self.Y);
		}

		/// <summary>
		/// The same within the area (0, 0, size).
		/// </summary>
		public static void restrict(this iRect self, iSize2 size)
		{
			restrict(self, new Rect(0, 0, size.Width, size.Height));
		}

		/// <summary>
		/// No area: a zero or negative side.
		/// </summary>
		public static bool isEmpty(this iSize2 self)
		{
			return self.Width <= 0 || self.Height <= 0;
		}
	}

	/// <summary>
	/// Width and height.
	/// </summary>
	public class Size : iSize2
	{
		public Size() { }
		public Size(int side) : this(side, side) { }
		public Size(int width, int height) { Width = width; Height = height; }
		public Size(iSize2 s) : this(s.Width, s.Height) { }

		public int Width { get; set; }
		public int Height { get; set; }

		/// <summary>
		/// Grows to hold s too.
		/// </summary>
		public void insert(iSize2 s)
		{
			insert(s.Width, s.Height);
		}

		public void insert(int width, int height)
		{
			Width = Math.Max(Width, width);
			Height = Math.Max(Height, height);
		}

		public override string ToString() { return string.Format("w:{0}, h:{1}", Width, Height); }
	}

	/// <summary>
	/// Width and height as a value (the companion of Point2v).
	/// </summary>
	public struct Size2v : iSize2
	{
		public Size2v(int width, int height) { Width = width; Height = height; }
		public Size2v(iSize2 s) { Width = s.Width; Height = s.Height; }

		public int Width { get; set; }
		public int Height { get; set; }

		public override string ToString() { return string.Format("w:{0}, h:{1}", Width, Height); }
	}

	/// <summary>
	/// Position by angle (degrees) and distance from a centre.
	/// </summary>
	public class PolarPosition
	{
		public PolarPosition() { }
		public PolarPosition(double phi, double radius) { Phi = phi; Radius = radius; }

		public double Phi { get; set; }
		public double Radius { get; set; }

		public override string ToString() { return string.Format("phi:{0}, r:{1}", Phi, Radius); }
	}
}

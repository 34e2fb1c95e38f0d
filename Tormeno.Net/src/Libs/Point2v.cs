/*
 * Mutable integer 2D point value that can be built from raw coordinates, another point or iPoint2,
 * or a size, whose Width and Height become X and Y.
 */
namespace Tormeno.Net.Libs
{
    public struct Point2v:iPoint2
    {
        public int X { get; set; }
        public int Y { get; set; }

        public Point2v(Point2v pnt)
        {
            this.X = pnt.X;
            this.Y = pnt.Y;
        }
        public Point2v(iPoint2 pnt)
        {
            this.X = pnt.X;
            this.Y = pnt.Y;
        }
        public Point2v(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }
        public Point2v(iSize2 s)
        {
            this.X = s.Width;
            this.Y = s.Height;
        }


        public override string ToString()
        {
            // For X=3 and Y=-4 this yields "x:3, y:-4".
            return string.Format("x:{0}, y:{1}", X, Y);
        }
    }
}

namespace DorteTia.Mobile.Geo.QuadTree
{
    /// <summary>
    /// A rectangle in coordinate space: X and Width run along latitude, Y and Height along
    /// longitude.
    /// </summary>
    public struct Rect
    {
        public Rect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; }
        public double Y { get; }
        public double Width { get; }
        public double Height { get; }
    }

    /// <summary>
    /// The part of the map on screen, by its edges.
    /// </summary>
    public struct MapRect
    {
        public MapRect(double minX, double minY, double maxX, double maxY)
        {
            MinX = minX;
            MinY = minY;
            MaxX = maxX;
            MaxY = maxY;
        }

        public double MinX { get; }
        public double MinY { get; }
        public double MaxX { get; }
        public double MaxY { get; }
    }

    public static class Utils
    {
        public static BoundingBox FBBoundingBoxForMapRect(Rect rect)
        {
            return new BoundingBox { x0 = rect.X, y0 = rect.Y, xf = rect.X + rect.Width, yf = rect.Y + rect.Height };
        }

    }
}

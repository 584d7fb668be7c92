using System.Collections.Generic;
using Xamarin.Forms.Maps;

namespace DorteTia.Mobile.Model
{
    /// <summary>
    /// A map point: X is the latitude and Y the longitude.
    /// </summary>
    public class Point : IPoint
    {
        public Point()
        {
        }

        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }

    /// <summary>
    /// A line through Points; open shapes are routes, closed ones are polygons.
    /// </summary>
    public class Shape
    {
        public IEnumerable<Point> Points { get; set; }

        public bool IsOpen { get; set; }

        public static implicit operator Shape(Point[] points)
        {
            return new Shape { Points = points };
        }
    }

    /// <summary>
    /// A pin of the map's model, with the Forms pin that holds its position.
    /// </summary>
    public class PinPoint
    {
        public Pin Pin { get; set; }
    }
}

using DorteTia.Mobile.Model;

namespace DorteTia.Mobile.Geo.QuadTree
{
    /// <summary>
    /// An annotation placed at a coordinate, as the quadtree stores it.
    /// </summary>
    public class PinPoint<TAnnotation, TCoordinate> where TCoordinate : IPoint, new()
    {
        private readonly TCoordinate _coordinate;

        protected PinPoint()
        {
        }

        public PinPoint(TAnnotation annotation, TCoordinate coordinate)
        {
            Annotation = annotation;
            _coordinate = coordinate;
        }

        public virtual TCoordinate Coordinate { get { return _coordinate; } }

        public TAnnotation Annotation { get; protected set; }
    }
}

using System.Collections.Generic;
using DorteTia.Mobile.Data;
using DorteTia.Mobile.Geo;
using DorteTia.Mobile.Geo.QuadTree;
using DorteTia.Mobile.Threading;
using DorteTia.Mobile.Model;

namespace DorteTia.Mobile.Geo.QuadTree
{
    /// <summary>
    /// A map pin that stands for several pins. Its coordinate is fixed when it is built, and its
    /// members are kept in Annotations.
    /// </summary>
    public class AnnotationCluster<TAnnotation, TCoordinate> : PinPoint<TAnnotation, TCoordinate>
        where TCoordinate : IPoint, new()
    {
        public override TCoordinate Coordinate { get { return _coordinate; } }
        private TCoordinate _coordinate;

        public AnnotationCluster(TCoordinate coordinate)
        {
            _coordinate = coordinate;
        }

        /// <summary>
        /// The manager fills this with the pins that were grouped into this cluster.
        /// </summary>
        public List<PinPoint<TAnnotation, TCoordinate>> Annotations;

        /// <summary>
        /// Lets a cluster be used wherever TAnnotation is expected, by returning the Annotation
        /// value inherited from PinPoint.
        /// </summary>
        public static implicit operator TAnnotation(AnnotationCluster<TAnnotation, TCoordinate> cluster)
        {
            return cluster.Annotation;
        }
    }
}

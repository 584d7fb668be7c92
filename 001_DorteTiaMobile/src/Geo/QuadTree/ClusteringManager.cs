/*
 * Groups map pins held in a quad tree into clusters for one view. The non-generic base class only
 * holds a static GetWorldRect delegate, which returns default(Rect) until it is replaced. The
 * abstract generic class owns the tree. Platform subclasses supply display, coordinate creation
 * and the zoom-to-grid scale factor. Every tree access inside a lock uses the instance itself as
 * the lock object, so adds, removes and queries from different threads are serialized.
 */
using System;
using System.Collections.Generic;
using DorteTia.Mobile.Data;
using DorteTia.Mobile.Geo;
using DorteTia.Mobile.Geo.QuadTree;
using DorteTia.Mobile.Threading;
using DorteTia.Mobile.Model;

namespace DorteTia.Mobile.Geo.QuadTree
{
    public class ClusteringManager
    {
        public static Func<Rect> GetWorldRect = () => default(Rect);
    }

    public abstract class ClusteringManager<TAnnotation, TMapView, TCoordinate>: ClusteringManager where TMapView : class where TCoordinate : IPoint, new()
    {
        public QuadTree<TAnnotation, TCoordinate> Tree => _tree;
        private QuadTree<TAnnotation, TCoordinate> _tree = new QuadTree<TAnnotation, TCoordinate>();
       
        public abstract void DisplayAnnotations(IEnumerable<TAnnotation> annotations, TMapView mapView);
        public abstract TCoordinate CreateCoordinate(double latitude, double longitude);
        public abstract double FBScaleFactorForZoomScale(double zoomScale);

        /// <summary>
        /// If annotations is null, the constructor keeps the empty tree created by the field
        /// initializer.
        /// </summary>
        public ClusteringManager(IEnumerable<PinPoint<TAnnotation, TCoordinate>> annotations = null)
        {
            if (annotations != null) AddAnnotations(annotations);
        }

        /// <summary>
        /// Replaces the whole contents. Setting the tree to null makes AddAnnotations create a
        /// fresh tree, and the lock means no reader sees the gap in between.
        /// </summary>
        public void SetAnnotations(IEnumerable<PinPoint<TAnnotation, TCoordinate>> annotations)
        {
            lock (this)
            {
                _tree = null;
                AddAnnotations(annotations);
            }
        }

        /// <summary>
        /// Creates the tree on demand if SetAnnotations has cleared it, and then inserts each pin
        /// one at a time.
        /// </summary>
        public void AddAnnotations(IEnumerable<PinPoint<TAnnotation, TCoordinate>> annotations)
        {
            lock (this)
            {
                if (_tree == null) _tree = new QuadTree<TAnnotation, TCoordinate>();
                foreach (var annotation in annotations) {
                    _tree.InsertAnnotation(annotation);
                }
            }
        }

        public void RemoveAnnotations(List<PinPoint<TAnnotation, TCoordinate>> annotations)
        {
            if (_tree == null) return;
            lock (this)
            {
                foreach (var annotation in annotations) {
                    _tree.RemoveAnnotation(annotation);
                }
            }
        }

        public List<PinPoint<TAnnotation, TCoordinate>> ClusteredAnnotationsWithinMapRect(MapRect rect, double zoomScale)
        {
            return ClusteredAnnotationsWithinMapRect(rect, zoomScale, null);
        }

        /// <summary>
        /// Divides the requested map rectangle into square grid cells of 1/scaleFactor map units
        /// and returns one entry per cell that is not empty. For example, with scaleFactor 0.5 and
        /// MinX 0, MaxX 5, the floored indexes are 0 to 2, giving three columns of 2 units each.
        /// </summary>
        public List<PinPoint<TAnnotation, TCoordinate>> ClusteredAnnotationsWithinMapRect(MapRect rect, double zoomScale, Dictionary<PinPoint<TAnnotation, TCoordinate>, bool> filter)
        {
            var scaleFactor = FBScaleFactorForZoomScale(zoomScale);

            // Flooring snaps the cell indexes to a fixed grid, so the same zoom gives the same
            // cells even as the view pans. The loops include maxX and maxY, so the partly visible
            // edge cell is also covered.
            var minX = (int)Math.Floor(rect.MinX * scaleFactor);
            var maxX = (int)Math.Floor(rect.MaxX * scaleFactor);
            var minY = (int)Math.Floor(rect.MinY * scaleFactor);
            var maxY = (int)Math.Floor(rect.MaxY * scaleFactor);

            List<PinPoint<TAnnotation, TCoordinate>> clusteredAnnotations = new List<PinPoint<TAnnotation, TCoordinate>>();
            lock (this)
            {
                for (var x = minX; x <= maxX; x++)
                {
                    for (var y = minY; y <= maxY; y++)
                    {
                        // Converts the cell index back into map units to get the cell's square.
                        // Utils then turns that square into the bounding box the tree searches.
                        var mapRect = new Rect(x / scaleFactor, y / scaleFactor, 1 / scaleFactor, 1 / scaleFactor);
                        var fbBoundingBox = Utils.FBBoundingBoxForMapRect(mapRect);
                        double totalLatitude = 0;
                        double totalLongitude = 0;
                        List<PinPoint<TAnnotation, TCoordinate>> annotations = new List<PinPoint<TAnnotation, TCoordinate>>();

                        _tree.EnumerateAnnotationsInBox(fbBoundingBox, (annotation) =>
                        {
                            // When a filter is given, only pins it maps to true are kept. The
                            // dictionary's indexer throws for any pin in the box that is missing
                            // from the filter, so the filter must hold every such pin.
                            if (filter == null || filter[annotation])
                            {
                                totalLatitude += annotation.Coordinate.X;
                                totalLongitude += annotation.Coordinate.Y;
                                annotations.Add(annotation);
                            }
                        });

                        var count = annotations.Count;
                        // A single pin is returned as it is. Two or more pins are replaced by one
                        // cluster, and an empty cell adds nothing.
                        if (count == 1) clusteredAnnotations.AddRange(annotations);
                        if (count > 1)
                        {
                            // The cluster sits at the mean of its members' X values and the mean
                            // of their Y values, which are passed as the first and second
                            // arguments.
                            var coordinate = CreateCoordinate(totalLatitude / count, totalLongitude / count);
                            var cluster = new AnnotationCluster<TAnnotation, TCoordinate>(coordinate);
                            cluster.Annotations = annotations;
                            clusteredAnnotations.Add(cluster);
                        }
                    }
                }
            }
            return clusteredAnnotations;
        }

        /// <summary>
        /// Returns a snapshot list of every pin in the tree, in the order the tree enumerates them.
        /// The list is built under the lock.
        /// </summary>
        public List<PinPoint<TAnnotation, TCoordinate>> AllAnnotations()
        {
            var annotations = new List<PinPoint<TAnnotation, TCoordinate>>();
            lock (this)
            {
                _tree.EnumerateAnnotations((annotation) =>
                {
                    annotations.Add(annotation);
                });
            }
            return annotations;

        }

        public delegate double RespondsToSelectorHandler(ClusteringManager<TAnnotation, TMapView, TCoordinate> sender);
    }
}

using System;
using System.Collections.Generic;
using DorteTia.Mobile.Model;

namespace DorteTia.Mobile.Geo.QuadTree
{
    /// <summary>
    /// Stores annotations by coordinate. A node holds up to Consts.kNodeCapacity annotations, then
    /// splits into four. The root covers ClusteringManager.GetWorldRect(), or the whole globe while
    /// that is empty.
    /// </summary>
    public class QuadTree<TAnnotation, TCoordinate> where TCoordinate : IPoint, new()
    {
        private static readonly BoundingBox World = new BoundingBox { x0 = -90, y0 = -180, xf = 90, yf = 180 };

        private readonly Node _root;

        public QuadTree()
        {
            var world = ClusteringManager.GetWorldRect();
            _root = new Node(world.Width > 0 && world.Height > 0 ? Utils.FBBoundingBoxForMapRect(world) : World);
        }

        /// <summary>
        /// False when the coordinate lies outside the tree's box.
        /// </summary>
        public bool InsertAnnotation(PinPoint<TAnnotation, TCoordinate> annotation)
        {
            return _root.Insert(annotation);
        }

        public bool RemoveAnnotation(PinPoint<TAnnotation, TCoordinate> annotation)
        {
            return _root.Remove(annotation);
        }

        public void EnumerateAnnotationsInBox(BoundingBox box, Action<PinPoint<TAnnotation, TCoordinate>> action)
        {
            _root.EnumerateInBox(box, action);
        }

        public void EnumerateAnnotations(Action<PinPoint<TAnnotation, TCoordinate>> action)
        {
            _root.EnumerateInBox(null, action);
        }

        private static bool Contains(BoundingBox box, IPoint point)
        {
            return box.x0 <= point.X && point.X <= box.xf && box.y0 <= point.Y && point.Y <= box.yf;
        }

        /// <summary>
        /// Half-open on the far edges, so a point on a line between two grid cells is in one only.
        /// </summary>
        private static bool InBox(BoundingBox box, IPoint point)
        {
            return box.x0 <= point.X && point.X < box.xf && box.y0 <= point.Y && point.Y < box.yf;
        }

        private static bool Intersects(BoundingBox a, BoundingBox b)
        {
            return a.x0 <= b.xf && a.xf >= b.x0 && a.y0 <= b.yf && a.yf >= b.y0;
        }

        private class Node
        {
            private readonly List<PinPoint<TAnnotation, TCoordinate>> _annotations = new List<PinPoint<TAnnotation, TCoordinate>>();
            private Node[] _children;

            public Node(BoundingBox box)
            {
                Box = box;
            }

            public BoundingBox Box { get; }

            public bool Insert(PinPoint<TAnnotation, TCoordinate> annotation)
            {
                if (!Contains(Box, annotation.Coordinate))
                    return false;

                if (_children == null)
                {
                    if (_annotations.Count < Consts.kNodeCapacity)
                    {
                        _annotations.Add(annotation);
                        return true;
                    }
                    Subdivide();
                }

                foreach (var child in _children)
                    if (child.Insert(annotation))
                        return true;
                return false;
            }

            public bool Remove(PinPoint<TAnnotation, TCoordinate> annotation)
            {
                if (!Contains(Box, annotation.Coordinate))
                    return false;
                if (_annotations.Remove(annotation))
                    return true;
                if (_children != null)
                    foreach (var child in _children)
                        if (child.Remove(annotation))
                            return true;
                return false;
            }

            /// <summary>
            /// A null box enumerates every annotation.
            /// </summary>
            public void EnumerateInBox(BoundingBox? box, Action<PinPoint<TAnnotation, TCoordinate>> action)
            {
                if (box.HasValue && !Intersects(Box, box.Value))
                    return;
                foreach (var annotation in _annotations)
                    if (!box.HasValue || InBox(box.Value, annotation.Coordinate))
                        action(annotation);
                if (_children != null)
                    foreach (var child in _children)
                        child.EnumerateInBox(box, action);
            }

            /// <summary>
            /// Splits the box into four; the annotations already held stay in this node.
            /// </summary>
            private void Subdivide()
            {
                var xMid = (Box.x0 + Box.xf) / 2;
                var yMid = (Box.y0 + Box.yf) / 2;
                _children = new[]
                {
                    new Node(new BoundingBox { x0 = Box.x0, y0 = Box.y0, xf = xMid, yf = yMid }),
                    new Node(new BoundingBox { x0 = xMid, y0 = Box.y0, xf = Box.xf, yf = yMid }),
                    new Node(new BoundingBox { x0 = Box.x0, y0 = yMid, xf = xMid, yf = Box.yf }),
                    new Node(new BoundingBox { x0 = xMid, y0 = yMid, xf = Box.xf, yf = Box.yf }),
                };
            }
        }
    }
}

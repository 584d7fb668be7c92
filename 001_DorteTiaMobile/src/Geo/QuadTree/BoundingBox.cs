/*
 * Mutable rectangle given by two corners: (x0, y0) and (xf, yf).
 */
using System;

namespace DorteTia.Mobile.Geo.QuadTree
{
    public struct BoundingBox
    {
        public Double x0, y0, xf, yf;
    }
}

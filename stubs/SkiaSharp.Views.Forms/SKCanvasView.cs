// Stand-in for SkiaSharp.Views.Forms: the canvas view draws on an off-screen surface of its
// requested size (48 x 48 while it has none) each time it is invalidated.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : View
    {
        /// <summary>The last drawing, for whoever shows it.</summary>
        public SKImage Snapshot { get; private set; }

        public void InvalidateSurface()
        {
            var info = new SKImageInfo(WidthRequest > 0 ? (int)WidthRequest : 48, HeightRequest > 0 ? (int)HeightRequest : 48);
            using (var surface = SKSurface.Create(info))
            {
                OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                Snapshot?.Dispose();
                Snapshot = surface.Snapshot();
            }
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
        }
    }
}

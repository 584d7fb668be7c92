/*
 * A SkiaSharp canvas view that repaints whenever PathStr or the fill colour changes, because both
 * the bindable property's callback and SetColor invalidate the surface. OnPaintSurface parses the
 * path again on each paint, scales it evenly, and shifts its bounding box to the top-left corner.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace Alrifen.Mobile.Utilities
{
    /// <summary>
    /// Draws SVG path data (PathStr), filled with one colour and scaled to fit the view.
    /// </summary>
    public class SvgDrawer : SKCanvasView
    {
        public static readonly BindableProperty PathStrProperty =
            BindableProperty.Create(nameof(PathStr), typeof(string), typeof(SvgDrawer), null,
                propertyChanged: (bindable, oldValue, newValue) => ((SvgDrawer)bindable).InvalidateSurface());

        private SKColor _color = SKColors.Black;

        public string PathStr
        {
            get { return (string)GetValue(PathStrProperty); }
            set { SetValue(PathStrProperty, value); }
        }

        public void SetColor(SKColor color)
        {
            _color = color;
            InvalidateSurface();
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            var canvas = e.Surface.Canvas;
            canvas.Clear();
            if (string.IsNullOrEmpty(PathStr))
                return;

            using (var path = SKPath.ParseSvgPathData(PathStr))
            using (var paint = new SKPaint { Color = _color, Style = SKPaintStyle.Fill, IsAntialias = true })
            {
                if (path == null)
                    return;
                var bounds = path.Bounds;
                // Taking the smaller ratio keeps the aspect ratio: path bounds of 24 by 12 on a 96
                // by 96 surface give min(4, 8) = 4, which fills the width. Max(…, 1) keeps a flat
                // path from dividing by zero.
                var scale = System.Math.Min(e.Info.Width / System.Math.Max(bounds.Width, 1), e.Info.Height / System.Math.Max(bounds.Height, 1));
                canvas.Scale(scale);
                canvas.Translate(-bounds.Left, -bounds.Top);
                canvas.DrawPath(path, paint);
            }
        }
    }
}

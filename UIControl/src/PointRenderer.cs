using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace UIControl
{
    /// <summary>
    /// Draws one curve of the equalizer graph from the points it is handed. What it draws is its
    /// own render content, so a hit test at the pointer finds it where its line or area lies.
    /// </summary>
    public class PointRenderer : FrameworkElement
    {
        private Geometry _geometry;
        private Brush _fill;
        private Pen _pen;

        /// <summary>
        /// Draws the points as one line; with a fill the first and last points are joined, so a
        /// curve that starts and ends on the 0 dB line closes into an area. Opacity applies to the
        /// whole curve, and undoes an earlier SetOpacity.
        /// </summary>
        public void Draw(Point[] points, Brush fill, Brush stroke, float thickness, float opacity, bool isDashed)
        {
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                context.BeginFigure(points[0], fill != null, fill != null);
                context.PolyLineTo(points.Skip(1).ToArray(), true, true);
            }

            geometry.Freeze();

            this._geometry = geometry;
            this._fill = fill;
            this._pen = new Pen(stroke, thickness);
            if (isDashed)
            {
                this._pen.DashStyle = DashStyles.Dash;
            }

            this.Opacity = opacity;
            this.InvalidateVisual();
        }

        /// <summary>
        /// Dims the curve by giving its fill and its line their own opacity.
        /// </summary>
        public void SetOpacity(double fill, double stroke)
        {
            this._fill = WithOpacity(this._fill, fill);
            if (this._pen != null)
            {
                this._pen = new Pen(WithOpacity(this._pen.Brush, stroke), this._pen.Thickness) { DashStyle = this._pen.DashStyle };
            }

            this.InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (this._geometry != null)
            {
                drawingContext.DrawGeometry(this._fill, this._pen, this._geometry);
            }
        }

        private static Brush WithOpacity(Brush brush, double opacity)
        {
            if (brush == null)
            {
                return null;
            }

            Brush copy = brush.CloneCurrentValue();
            copy.Opacity = opacity;
            return copy;
        }
    }
}

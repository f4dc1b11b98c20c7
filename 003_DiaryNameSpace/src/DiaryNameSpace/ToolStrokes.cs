/*
 * Defines two custom ink strokes that replace default stroke rendering with an orange dash-dot-dot
 * pen. RetrangleStroke turns its points into an axis-aligned rectangle outline. LockSetImageStroke
 * paints the image held in the static LockSetTool.selectImage into its rect and then outlines the
 * stroke's own geometry.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Ink;
using System.Windows.Media;

namespace DiaryNameSpace
{
    public class RetrangleStroke : Stroke
    {
        public RetrangleStroke(StylusPointCollection points, DrawingAttributes da)
            : base(points, da)
        {

        }

        protected override void DrawCore(DrawingContext drawingContext, DrawingAttributes drawingAttributes)
        {
            Pen pen = new Pen(Brushes.Orange, 3);
            pen.DashStyle = DashStyles.DashDotDot;

            StylusPointCollection points = GetBezierStylusPoints();
            Point downLeft, topRight, topLeft, downRight;
            // The first and last smoothed points are opposite corners, whatever the path between
            // them. For example, first (10,50) and last (40,20) give topLeft (10,20) and downRight
            // (40,50).
            downLeft = points[0].ToPoint();
            topRight = points[points.Count - 1].ToPoint();
            topLeft = new Point();
            downRight = new Point();
            topLeft.X = downLeft.X;
            topLeft.Y = topRight.Y;
            downRight.X = topRight.X;
            downRight.Y = downLeft.Y;

            drawingContext.DrawLine(pen, downLeft, topLeft);
            drawingContext.DrawLine(pen, downLeft, downRight);
            drawingContext.DrawLine(pen, topRight, topLeft);
            drawingContext.DrawLine(pen, topRight, downRight);
        }
    }


    public class LockSetImageStroke : Stroke
    {
        public Rect rect;

        public LockSetImageStroke(StylusPointCollection points, DrawingAttributes da)
            : base(points, da)
        {
            GetBounds();
        }

        protected override void DrawCore(DrawingContext drawingContext, DrawingAttributes drawingAttributes)
        {
            Pen pen = new Pen(Brushes.Orange, 2);
            pen.DashStyle = DashStyles.DashDotDot;
            // The image is static, so every such stroke shows the same one. With none set, only
            // the outline is drawn; otherwise the outline is drawn on top of the image.
            if (LockSetTool.selectImage != null)
            {
                drawingContext.DrawImage(LockSetTool.selectImage, rect);
            }

            drawingContext.DrawGeometry(null, pen, GetGeometry());
        }
    }
}

using System.Windows.Ink;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
namespace DiaryNameSpace
{
    /// <summary>
    /// Draws its points as an open dashed orange polyline 2 wide, whatever the DrawingAttributes
    /// say.
    /// </summary>
    public class PologonStroke : Stroke
    {
        public bool IsClosed = false;
        public StylusPointCollection spc;

        public PologonStroke(StylusPointCollection points, DrawingAttributes da)
            : base(points, da)
        {
            // keep the collection of the points passed in
            spc = points;
        }

        // override the DrawCore method to draw the polyline
        protected override void DrawCore(DrawingContext drawingContext, DrawingAttributes drawingAttributes)
        {
            // create a dashed pen with which to draw the lines
            Pen p = new Pen(Brushes.Orange, 2);
            p.DashStyle = DashStyles.DashDotDot;
            // loop through the points, drawing lines between each one
            for (int i = 0; i < spc.Count - 1; i++)
            {
                // Fewer than two points draws nothing, and the last point is not joined back to
                // the first.
                drawingContext.DrawLine(p, spc[i].ToPoint(), spc[i + 1].ToPoint());
            }
        }
    }
}

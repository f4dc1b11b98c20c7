/*
 * A stroke for the line tool's rubber-band preview: it draws a dashed line between two stored
 * points in its own colour and width, not along the stylus points it is built with.
 */
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;

namespace DiaryNameSpace
{
    public class LineStroke: Stroke
    {
        private Point begin;
        private Point end;
        private Color color = Color.FromArgb(255, 0, 0, 0);
        private int penWidth = 1;

        public LineStroke(StylusPointCollection points, DrawingAttributes da,Point begin,Point end,int width,Color color)
            :base(points, da)
        {
            this.color = color;
            this.penWidth = width;
            this.begin = begin;
            this.end = end;
        }

        /// <summary>
        /// The drawing attributes passed in are not used.
        /// </summary>
        protected override void DrawCore(DrawingContext drawingContext, DrawingAttributes drawingAttributes)
        {
            Pen pen = new Pen(new SolidColorBrush(color), penWidth);
            pen.DashStyle = DashStyles.Dash;
            drawingContext.DrawLine(pen, begin, end);
        }
    }
}

/*
 * Draws live stylus input as a dashed line by stroking short segments while the pen moves. OnDraw
 * keeps prePoint as the end of the last dash between calls. A one-point call resets prePoint, and
 * a two-point call walks from it toward the new point, handing each dash to Draw. Calls with any
 * other number of points draw nothing.
 */
using System;
using System.Globalization;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Input.StylusPlugIns;
using System.Windows.Media;
using System.Collections.Generic;


namespace DiaryNameSpace
{
    /// <summary>
    /// 虚点橡皮触摸插件
    /// </summary>
    class VritualLineDynamicRenderer : DynamicRenderer
    {
        Point prePoint;
        [ThreadStatic]
        Pen pen;
        private static readonly double emptyLen = 10;//空隙长度
        public VritualLineDynamicRenderer()
        {
            pen = new Pen(Brushes.Black, 1);
            // Frozen, because OnDraw uses it on the dynamic rendering thread.
            pen.Freeze();
        }
        protected override void OnDraw(DrawingContext dc, StylusPointCollection ps, Geometry geo, Brush b)
        {
            if (ps.Count == 1)//只有一个点
            {
                //备份起点
                prePoint = (Point)ps[0];
                return;
            }
            else if (ps.Count == 2)
            {
                // The walk starts from the last dash end, not from ps[0], so the pattern carries
                // on across calls.
                Point p1 = prePoint;
                Point p2 = (Point)ps[1];
                double dl = Point.Subtract(p1, p2).Length;
                // A jump is skipped only when it is longer than both the work-area width and
                // height, and prePoint is left as it was.
                if (dl > SystemParameters.WorkArea.Width && dl>SystemParameters.WorkArea.Height)
                {
                    //移动距离过大，跳过
                    return;
                }
                if (dl < emptyLen)//移动距离小于空隙长度
                {
                    //不处理
                    return;
                }
                //移动距离大于空隙长度。=》剪碎
                List<Point> pList = new List<Point>();
                //动点在x和y方向的步进
                double dx = (p2.X - p1.X) / dl;
                double dy = (p2.Y - p1.Y) / dl;
                // Sample points lie one unit apart; for p1=(0,0) and p2=(25,0), dl is 25 and the
                // samples are x=0 through 24.
                for (int i = 0; i < dl; i++)
                {
                    Point p = new Point(p1.X + dx * i, p1.Y + dy * i);
                    pList.Add(p);
                }
                //进行画点，进行跳点
                for (int i = 0; i < pList.Count; i++)
                {
                    var p = pList[i];
                    var v = Point.Subtract(prePoint, p);
                    // A dash is cut once a sample is more than 10 away. At x=11 it strokes 0 to
                    // 5.5 and moves prePoint to 11; at x=22 it strokes 11 to 16.5. Samples 23 and
                    // 24 wait for the next call.
                    if (v.Length > emptyLen)
                    {
                        Draw(dc, prePoint, p);
                        prePoint = pList[i];
                    }
                }
            }
        }
        private void Draw(DrawingContext dc, Point p1, Point p2)
        {
            //中点
            Point p3 = new Point((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2);
            // Only the first half of each step is stroked, so the second half stays empty as the
            // gap.
            dc.DrawGeometry(null, pen, Geometry.Parse(string.Format(CultureInfo.InvariantCulture, "M {0},{1} L{2},{3}", p1.X, p1.Y, p3.X, p3.Y)));//线段
        }
    }
}

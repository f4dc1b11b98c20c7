/*
 * Pans a ScrollViewer by dragging the mouse over a DtCanvas. OnDown starts a drag only for a press
 * strictly inside PainterCanvas.currWidth by currHeight, records the starting scroll offsets and
 * attaches canvas_MouseMove; OnUp and Clear detach it again. canvas_MouseMove does the scrolling,
 * while OnMove only picks the cursor. The press and the move events share state through isDrag,
 * first and basePoint.
 */
namespace DiaryNameSpace
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Ink;
    using System.Windows.Controls;
    using System.Windows.Media;

    class ScoviewMoveTool : Tool
    {
        private ScrollViewer viewer;
        private DtCanvas canvas;
        /// <summary>
        /// True while canvas_MouseMove is subscribed, so repeated presses never add the handler a
        /// second time.
        /// </summary>
        private bool bindMouseMove = false;
        private Cursor OnSelectCursor = CursorFactory.GetPanToolCursor();
        private Cursor OnMoveSelectedCurosr = CursorFactory.GetPanToolCursorMouseDown();
        private bool isDrag = false;
        private Point basePoint;
        /// <summary>
        /// When true, the next move event only re-anchors basePoint and does no scrolling.
        /// </summary>
        private bool first = true;
        private double startVerticalOffset;
        private double startHorizontalOffset;

        public ScoviewMoveTool(DtCanvas canvas, ScrollViewer veiwer)
        {
            this.canvas = canvas;
            this.viewer = veiwer;
        }

        public override bool OnDown(Point pt)
        {
            if (pt.X > 0
                && pt.Y > 0
                && pt.X < PainterCanvas.currWidth
                && pt.Y < PainterCanvas.currHeight)
            {
                basePoint = pt;
                // The press point is truncated to whole pixels, as the move positions are in
                // canvas_MouseMove.
                basePoint.X = (int)basePoint.X;
                basePoint.Y = (int)basePoint.Y;
                isDrag = true;
                first = true;
                startVerticalOffset = this.viewer.VerticalOffset;
                startHorizontalOffset = this.viewer.HorizontalOffset;
                this.canvas.Cursor = OnMoveSelectedCurosr;
                if (!bindMouseMove)
                {
                    bindMouseMove = true;
                    canvas.MouseMove += new MouseEventHandler(canvas_MouseMove);
                }
            }
            return false;
        }

        private void canvas_MouseMove(object sender, MouseEventArgs e)
        {
            Point pt = e.GetPosition(null);
            // The first move after a press replaces basePoint with a position from
            // e.GetPosition(null), so later distances are measured in that same coordinate space.
            // This event scrolls nothing.
            if (first)
            {
                basePoint = pt;
                first = false;
                return;
            }
            if (isDrag && e.LeftButton == MouseButtonState.Pressed)
            {
                pt.X = (int)pt.X;
                pt.Y = (int)pt.Y;
                double distanceX = pt.X - basePoint.X;
                double distanceY = pt.Y - basePoint.Y;
                // Unscaled panning uses the total drag from the press. With startHorizontalOffset = 200 and a drag 30
                // px to the right, the offset becomes 170.
                if (canvas.RenderTransform == null)
                {
                    viewer.ScrollToHorizontalOffset(startHorizontalOffset - distanceX);
                    viewer.ScrollToVerticalOffset(startVerticalOffset - distanceY);
                    return;
                }
                ScaleTransform st = (ScaleTransform)canvas.RenderTransform;
                // Under a scale, a move smaller than the scale factor on both axes is ignored;
                // with ScaleX = ScaleY = 2, a 1 px jitter does nothing.
                if (Math.Abs(distanceX) < st.ScaleX && Math.Abs(distanceY) < st.ScaleY)
                {
                    return;
                }
                // Scaled panning is incremental: it scrolls from the current offset by the step
                // since the last handled move, then re-anchors basePoint. A 5 px move to the right
                // lowers the horizontal offset by 5. When either scale is 1 or less, nothing
                // scrolls.
                if (st.ScaleX > 1 && st.ScaleY > 1)
                {
                    pt.X = (int)pt.X;
                    pt.Y = (int)pt.Y;
                    viewer.ScrollToHorizontalOffset(viewer.HorizontalOffset - distanceX);
                    viewer.ScrollToVerticalOffset(viewer.VerticalOffset - distanceY);
                    basePoint = pt;
                }
            }
        }

        public override bool OnMove(Point pt)
        {
            // Any exception from setting the cursor is swallowed, and the method returns false
            // either way.
            try
            {
                if (pt.X > 0
                && pt.Y > 0
                && pt.X < PainterCanvas.currWidth
                && pt.Y < PainterCanvas.currHeight)
                {
                    this.canvas.Cursor = OnSelectCursor;
                }
                else
                {
                    this.canvas.Cursor = Cursors.Arrow;
                }

                // During a drag the pressed cursor replaces the position-based choice made above.
                if (isDrag)
                {
                    this.canvas.Cursor = OnMoveSelectedCurosr;
                }
            }
            catch (Exception)
            { }
            return false;
        }

        public override bool OnUp(Point pt)
        {
            first = true;
            isDrag = false;
            if (bindMouseMove)
            {
                bindMouseMove = false;
                // A new delegate for the same instance method compares equal, so this removes the
                // handler added in OnDown.
                canvas.MouseMove -= new MouseEventHandler(canvas_MouseMove);
            }
            return base.OnUp(pt);
        }

        public override void Clear()
        {
            // Detaches the handler when the tool is cleared mid-drag, so the canvas no longer
            // calls into this tool.
            if (bindMouseMove)
            {
                bindMouseMove = false;
                canvas.MouseMove -= new MouseEventHandler(canvas_MouseMove);
            }
            base.Clear();
        }
    }
}

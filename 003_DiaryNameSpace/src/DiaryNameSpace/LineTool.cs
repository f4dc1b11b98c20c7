/*
 * A two-click straight-line tool that draws onto the current layer's BGRA pixel buffer held in
 * PainterCanvas's static fields. The first click inside the canvas stores the start point and
 * moves to the Next state. In Next, mouse moves replace the ink canvas's strokes with a dashed
 * LineStroke preview, and a second click inside the canvas renders a solid line into the affected
 * rectangle of the layer. That click also shows the updated layer, saves undo history and syncs
 * the back buffer. A right click, Cancel, Clear or a layer change drops the preview and returns to
 * First.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Ink;
using System.Windows;
using PaintTools;

namespace DiaryNameSpace
{
    internal class LineTool : Tool
    {
        /// <summary>
        /// First waits for the start point; Next holds basePoint and waits for the end point.
        /// </summary>
        private enum State
        {
            First,
            Next,
        }

        private int penWidth = 1;
        private int layer;
        private Color penColor = Color.FromArgb(255, 0, 0, 0);

        private DtCanvas canvas;
        private Cursor LineCursor = CursorFactory.GetGenericToolCursor();

        private State state = State.First;
        private Point basePoint;    //画线的其中一个端点，初始点
        private Stroke lastStroke;   //最后的一笔

        /// <summary>
        /// A copy of the whole layer taken at the first click.
        /// </summary>
        private byte[] unChanged;   //更改前的数据

        public LineTool(DtCanvas canvas, int layer, int penWidth, Color color)
        {
            this.canvas = canvas;
            this.layer = layer;
            this.penWidth = penWidth;
            this.penColor = color;
        }

        public override bool OnDown(Point pt)
        {
            // Coordinates are truncated toward zero to whole pixels, e.g. 12.7 becomes 12, so the
            // endpoints and the rectangle maths use integer pixels.
            pt.X = (int)pt.X;
            pt.Y = (int)pt.Y;

            switch (state)
            {
                case State.First:
                    OnFirstDown(pt);
                    break;
                case State.Next:
                    OnNextDown(pt);
                    break;
            }

            return base.OnDown(pt);
        }

        public override bool OnMove(Point pt)
        {
            pt.X = (int)pt.X;
            pt.Y = (int)pt.Y;

            switch (state)
            {
                case State.First:
                    OnFirstMove(pt);
                    break;
                case State.Next:
                    OnNextMove(pt);
                    break;
            }

            return base.OnMove(pt);
        }

        public override bool OnUp(Point pt)
        {
            pt.X = (int)pt.X;
            pt.Y = (int)pt.Y;

            switch (state)
            {
                case State.First:
                    OnFirstUp(pt);
                    break;
                case State.Next:
                    OnNextUp(pt);
                    break;
            }

            return base.OnUp(pt);
        }

        public override bool OnLostMouseCapture()
        {
            return base.OnLostMouseCapture();
        }


        //鼠标右键点击，进入第一个状态状态
        public override bool OnRightDown(System.Windows.Point pt)
        {
            // Clearing removes every stroke on the ink canvas, which includes the preview, and any
            // pending start point is abandoned.
            canvas.Strokes.Clear();
            state = State.First;
            return base.OnRightDown(pt);
        }

        public override void Cancel()
        {
            canvas.Strokes.Clear();
            state = State.First;
            base.Cancel();
        }

        public override void Clear()
        {
            canvas.Strokes.Clear();
            state = State.First;
            base.Clear();
        }

        /// <summary>
        /// A pending line is abandoned, so the next click starts a new one on the new layer.
        /// </summary>
        public override void OnLayerChanged(int layer)
        {
            canvas.Strokes.Clear();
            state = State.First;
            this.layer = layer;
        }

        /// <summary>
        /// The new colour applies at once, also to a line already started: the next preview and the
        /// committed line both use it.
        /// </summary>
        public override void OnColorChanged(Color color)
        {
            this.penColor = color;
        }

        private bool OnFirstDown(Point pt)
        {
            // The bounds are strict, so x or y of 0, x equal to currWidth and y equal to
            // currHeight all count as outside and the click is ignored.
            if (pt.X > 0 && pt.Y > 0 && pt.X < PainterCanvas.currWidth && pt.Y < PainterCanvas.currHeight)
            {
                canvas.Strokes.Clear();
                this.lastStroke = null;
                this.basePoint = pt;
                this.state = State.Next;

                //克隆只是为了体现数据的修改前后
                this.unChanged = (byte[])PainterCanvas.currLayerData.Clone();
            }
            return false;
        }

        //鼠标第一次点击前，根据位置设置光标
        private bool OnFirstMove(Point pt)
        {
            if (pt.X > 0 && pt.Y > 0 && pt.X < PainterCanvas.currWidth && pt.Y < PainterCanvas.currHeight)
            {
                canvas.Cursor = LineCursor;
            }
            else
            {
                canvas.Cursor = Cursors.Arrow;
            }

            return false;
        }

        private bool OnFirstUp(Point pt)
        {
            return false;
        }

        //鼠标第二次点击，进行绘图
        private bool OnNextDown(Point pt)
        {
            // As with the first click and the preview, a click outside the canvas is ignored and
            // the line stays pending.
            if (!(pt.X > 0 && pt.Y > 0 && pt.X < PainterCanvas.currWidth && pt.Y < PainterCanvas.currHeight))
            {
                return false;
            }
            // The state is reset before drawing, so the next click starts a new line.
            this.state = State.First;

            canvas.Strokes.Clear();
            this.lastStroke = null;
            //线段画刷
            SolidColorBrush brush = new SolidColorBrush(this.penColor);
            //画笔
            Pen pen = new Pen(brush, this.penWidth);
            Int32Rect destRect = new Int32Rect();

            // The inclusive bounding box of the two endpoints: base (10,20) and click (4,25) give
            // X 4, Y 20, width 7, height 6.
            destRect.X = (int)Math.Min(basePoint.X, pt.X);
            destRect.Y = (int)Math.Min(basePoint.Y, pt.Y);
            destRect.Width = (int)Math.Max(basePoint.X, pt.X) - destRect.X + 1;
            destRect.Height = (int)Math.Max(basePoint.Y, pt.Y) - destRect.Y + 1;
            bool direction = false;

            // direction is false when the box's top-left corner is an endpoint, so the line runs
            // from top-left to bottom-right; otherwise it runs from top-right to bottom-left. In
            // the example, (4,20) is neither endpoint, so direction is true.
            if ((destRect.X == (int)basePoint.X && destRect.Y == (int)basePoint.Y) ||
                (destRect.X == (int)pt.X && destRect.Y == (int)pt.Y))
            {
                direction = false;
            }
            else
            {
                direction = true;
            }

            // The rectangle grows by the pen width on every side, clipped to the canvas, so a
            // thick line is not cut off at its bounding box. The line's box then starts offX, offY
            // into the rectangle and spans lineW, lineH.
            int lineW = destRect.Width - 1;
            int lineH = destRect.Height - 1;
            // Continuing with pen width 3: lineW 6, lineH 5, offX and offY 3, so the rectangle
            // starts at (1,17) and is 13 by 12 unless the right or bottom edge clips it. offX is
            // smaller than the pen width only when the box lies nearer than that to the left edge.
            int offX = Math.Min(destRect.X, this.penWidth);
            int offY = Math.Min(destRect.Y, this.penWidth);
            destRect.X = destRect.X - offX;
            destRect.Y = destRect.Y - offY;
            destRect.Width = Math.Min(destRect.Width + offX + this.penWidth, PainterCanvas.currWidth - destRect.X);
            destRect.Height = Math.Min(destRect.Height + offY + this.penWidth, PainterCanvas.currHeight - destRect.Y);

            //绘图对象
            DrawingVisual dv = new DrawingVisual();
            //DrawingContext，提供一系列的画图功能
            DrawingContext dc = dv.RenderOpen();


            // Four bytes per pixel with no row padding, so the stride is width * 4. The layer's
            // current pixels under the rectangle are copied in and drawn as the background, one to
            // one since at 96 dpi a pixel is one device-independent unit, so the line lands over
            // the existing content.
            byte[] sourcebuf = new byte[destRect.Width * 4 * destRect.Height];

            //克隆选取区域的原有数据
            Copy(sourcebuf, destRect.Width*4, destRect, PainterCanvas.currLayerData, PainterCanvas.currWidth * 4);

            //可写入图像
            WriteableBitmap writeableBitmap = new WriteableBitmap(destRect.Width, destRect.Height, 96, 96, PixelFormats.Bgra32, null);
            //将源缓冲写入可写入图像
            writeableBitmap.WritePixels(new Int32Rect(0, 0, destRect.Width, destRect.Height), sourcebuf, destRect.Width * 4, 0);

            //makes the object unmodifiable and readable by other threads
            writeableBitmap.Freeze();
            //绘图上下文绘图
            dc.DrawImage(writeableBitmap, new Rect(0, 0, destRect.Width, destRect.Height));

            //确定起点
            if (direction == false)
            {
                // In local coordinates the endpoints are the centres of the clicked pixels, which
                // lie offX, offY into the rectangle.
                dc.DrawLine(pen, new Point(offX + 0.5, offY + 0.5), new Point(offX + lineW + 0.5, offY + lineH + 0.5));
            }
            else
            {
                // From top-right to bottom-left through pixel centres: in the example, from local
                // (9.5,3.5) to (3.5,8.5), which are base (10,20) and click (4,25) shifted by the
                // rectangle's origin (1,17).
                dc.DrawLine(pen, new Point(offX + lineW + 0.5, offY + 0.5), new Point(offX + 0.5, offY + lineH + 0.5));
            }
            //关闭上下文，并应用对该视觉效果进行的所有更改
            dc.Close();

            // The visual is rendered into a premultiplied-alpha bitmap and then converted to
            // straight Bgra32, the layer's format.
            RenderTargetBitmap target = new RenderTargetBitmap(destRect.Width, destRect.Height, 96, 96, PixelFormats.Pbgra32);
            target.Render(dv);

            //目标，生成
            WriteableBitmap afterwriteableBitmap = new WriteableBitmap(
                new FormatConvertedBitmap(target, PixelFormats.Bgra32, null, 0)
                );

            // For Bgra32 this is width * 32 / 8 = width * 4, the same row layout the layer uses.
            int stride = afterwriteableBitmap.PixelWidth * afterwriteableBitmap.Format.BitsPerPixel / 8;
            int bufferSize = stride * afterwriteableBitmap.PixelHeight;
            byte[] pixelsCanvasBmap = new byte[bufferSize];
            //画完线后的数据copy到画纸中
            afterwriteableBitmap.CopyPixels(pixelsCanvasBmap, stride, 0);
            // The whole rectangle is written back, so pixels the line does not touch are replaced
            // by their re-rendered copies.
            DrawLine2Data(PainterCanvas.currLayerData, PainterCanvas.currWidth * 4, new Int32Rect(
                destRect.X, destRect.Y, destRect.Width, destRect.Height), pixelsCanvasBmap, stride);

            // A new frozen bitmap of the full layer is built and used by both the editor image and
            // the preview image.
            WriteableBitmap layerBitmap = new WriteableBitmap(PainterCanvas.currWidth, PainterCanvas.currHeight, 96, 96, PixelFormats.Bgra32, null);
            //将源缓冲复制到写入图像
            layerBitmap.WritePixels(new Int32Rect(0, 0, PainterCanvas.currWidth, PainterCanvas.currHeight), PainterCanvas.currLayerData, PainterCanvas.currWidth * 4, 0);
            layerBitmap.Freeze();

            //设置图像
            PainterCanvas.currImageCtrl.Source = layerBitmap;
            // History is saved next, before the following call synchronises the back buffer with
            // the layer.
            PainterCanvas.currPreviewImage.Source = layerBitmap;

            //保存图像修改记录
            GobalVariable.undoredo.SavePaintHistory(GobalVariable.EditingDiary, GobalVariable.CurrentIndex, PainterCanvas.currBackBufData, PainterCanvas.currLayerData, destRect, layer);

            //同步缓冲buffer
            GraphicUtils.CopyPixelData(PainterCanvas.currBackBufData, PainterCanvas.currLayerData, PainterCanvas.currBitmap.BackBufferStride, destRect);

            return false;
        }

        //鼠标第二次点击产生预览图形，鼠标移动的时候预览画线
        private bool OnNextMove(Point pt)
        {

            // Moves outside the canvas leave the previous preview in place.
            if (pt.X > 0 && pt.Y > 0 && pt.X < PainterCanvas.currWidth && pt.Y < PainterCanvas.currHeight)
            {
                canvas.Strokes.Clear();

                StylusPointCollection collection = new StylusPointCollection();
                // The single stylus point only lets the Stroke be constructed; LineStroke draws
                // from basePoint to the cursor instead.
                collection.Add(new StylusPoint(0, 0, 0.4f));
                //添加线段
                lastStroke = new LineStroke(collection, canvas.DefaultDrawingAttributes, basePoint, pt, penWidth, penColor);
                //将线段加入画布
                canvas.Strokes.Add(lastStroke);
            }
            return false;
        }

        private bool OnNextUp(Point pt)
        {
            return false;
        }

        //拷贝区域，拷贝的目的是为了得到拷贝区域的数据，做笔等操作。拷贝数据两个用处：1：克隆画笔工具的初始端点
        //2：克隆需要修改的选定区域，以免笔单层修改
        private void Copy(byte[] dst, int DStride, Int32Rect rect, byte[] source, int SStride)
        {
            // Copies rect.Height rows of DStride bytes, starting at column rect.X of row rect.Y in
            // source, into a packed buffer; DStride is the number of bytes taken per row, so it
            // must be rect.Width * 4. In the example, row 2 reads from 19 * SStride + 4.
            int dstIdx, srcIdx;
            int readyY = rect.Y; //目标区域
            for (int y = 0; y < rect.Height; y++)
            {
                dstIdx = y * DStride;
                srcIdx = readyY * SStride + rect.X * 4;

                //以下是目标区域的拷贝
                for (int j = 0; j < DStride; j++)
                {
                    dst[dstIdx + j] = source[srcIdx + j];
                }
                readyY += 1;
            }
        }

        //目标区域被绘图工具所修改，所以线段直接绘制在目标data上
        private void DrawLine2Data(byte[] dst, int DStride, Int32Rect rect, byte[] source, int SStride)
        {
            // The reverse of Copy: each packed row of rect.Width * 4 bytes from source is written
            // at column rect.X of row rect.Y + y in dst.
            int dstIdx, srcIdx;
            int copycount = rect.Width * 4;
            //目标区域，被修改的区域
            int readyY = rect.Y;
            for (int y = 0; y < rect.Height; y++)
            {
                dstIdx = readyY * DStride + rect.X * 4;
                srcIdx = y * SStride;

                for (int j = 0; j < copycount; j++)
                {
                    dst[dstIdx + j] = source[srcIdx + j];
                }
                readyY += 1;
            }
        }
    }
}

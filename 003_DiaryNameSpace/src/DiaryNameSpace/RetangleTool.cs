/*
 * Implements a rectangular select-and-move tool over the current layer's BGRA pixel buffer in
 * PainterCanvas. Pressing, dragging and releasing draws a rubber-band outline and fixes a
 * selection. Turn2MoveImageMode then lifts those pixels into a separate buffer and clears them
 * from the layer, and later drags move only the outline. A press outside the selection, a
 * right-click or a layer change then either commits the move, blending the lifted pixels in at the
 * new place and saving an undo record, or restores the layer from the snapshot taken at lift time.
 * The mMode field decides which handler each pointer event reaches.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Media;
using System.Windows.Ink;
using System.Windows.Input;

namespace DiaryNameSpace
{
    public class RetangleTool : Tool
    {
        #region 私有成员

        /// <summary>
        /// Frozen bitmap of the most recently lifted or copied pixels; it is static, so every
        /// instance of the tool shares it.
        /// </summary>
        public static WriteableBitmap copyBitmap;
        private DtCanvas canvas;
        /// <summary>
        /// Current stage of the state machine; it starts in SelectRect, and each public pointer
        /// handler dispatches on it.
        /// </summary>
        private SelectMode mMode;
        private int layer;
        /// <summary>
        /// Corner where the selection drag began, in whole-pixel coordinates.
        /// </summary>
        private Point basePoint;
        private bool basePointDown;
        /// <summary>
        /// Outline stroke now shown on the ink canvas; each update removes it and adds a
        /// replacement, so only one is shown.
        /// </summary>
        private Stroke lastStroke;
        private bool isDrag;
        /// <summary>
        /// Pointer position where the current move drag started; drag offsets are measured from it.
        /// </summary>
        private Point moveBase;
        /// <summary>
        /// The selection as first drawn; together with MoveRect2 it is passed to the undo record.
        /// </summary>
        private Rect Orignalrect = new Rect();
        /// <summary>
        /// MoveRect1 is the selection's position when the current drag began and MoveRect2 its
        /// position under the pointer now; OnImageUp copies the second into the first.
        /// </summary>
        private Rect MoveRect1 = new Rect();
        private Rect MoveRect2 = new Rect();
        /// <summary>
        /// Set by any drag step; Clear uses it to choose between committing the moved pixels and
        /// only restoring the layer.
        /// </summary>
        private bool IsRectMoved;
        /// <summary>
        /// unChanged, tmpOriginal and lastResult are whole-layer copies (width*height*4 bytes,
        /// BGRA) made at lift time: the untouched layer for cancel and undo, the layer with the
        /// selection cleared, and the composited output. copiedRect holds only the lifted
        /// rectangle, Width*4 bytes per row.
        /// </summary>
        private byte[] unChanged;
        private byte[] tmpOriginal;
        private byte[] copiedRect;
        private byte[] lastResult;

        /// <summary>
        /// SelectRect means drawing a selection. MoveSelectRect means the selection is fixed but
        /// not yet lifted; only OnSelectUp sets it, and it is replaced before that method returns.
        /// MoveSelectRectImage means the pixels are lifted and can be dragged.
        /// </summary>
        private enum SelectMode
        {
            SelectRect,
            MoveSelectRect,
            MoveSelectRectImage
        }

        #endregion

        #region 公有方法
        public RetangleTool(DtCanvas canvas, int layerIndex)
        {
            layer = layerIndex;
            mMode = SelectMode.SelectRect;
            this.canvas = canvas;
        }

        ~RetangleTool()
        {
            canvas = null;
        }

        public override bool OnDown(Point pt)
        {
            // Coordinates are truncated toward zero to whole pixels, e.g. (12.7, 3.2) becomes (12,
            // 3), so rectangles map straight onto buffer indices; MoveSelectRect has no case here.
            pt = new Point((int)pt.X, (int)pt.Y);
            switch(mMode)
            {
                case SelectMode.SelectRect:
                    OnSelectDown(pt);
                    break;
                case SelectMode.MoveSelectRectImage:
                    OnImageDown(pt);
                    break;
            }
            return false;
        }

        public override bool OnMove(Point pt)
        {
            pt = new Point((int)pt.X, (int)pt.Y);
            switch(mMode)
            {
                case SelectMode.SelectRect:
                    OnSelectMove(pt);
                    break;
                case SelectMode.MoveSelectRectImage:
                    OnImageMove(pt);
                    break;
            }
            return false;
        }

        public override bool OnUp(Point pt)
        {
            pt = new Point((int)pt.X, (int)pt.Y);
            switch (mMode)
            {
                case SelectMode.SelectRect:
                    OnSelectUp(pt);
                    break;
                case SelectMode.MoveSelectRectImage:
                    OnImageUp(pt);
                    break;
            }
            return false;
        }

        public override bool OnRightDown(Point pt)
        {
            pt = new Point((int)pt.X, (int)pt.Y);
            switch (mMode)
            {
                case SelectMode.SelectRect:
                    OnSelectRightDown(pt);
                    break;
                case SelectMode.MoveSelectRectImage:
                    OnImageRightDown(pt);
                    break;
            }
            return false;
        }

        public override void Clear()
        {
            // Outside MoveSelectRectImage nothing is lifted, so there is nothing to commit.
            if (mMode != SelectMode.MoveSelectRectImage)
                return;
            if (IsRectMoved)
            {
                // Starts from the layer with the hole left by lifting and composites the lifted
                // pixels at their final place; MoveRect2 may reach past the layer edges, and
                // BlendRect2Bitmap clips it.
                lastResult = (byte[])tmpOriginal.Clone();
                BlendRect2Bitmap(lastResult, PainterCanvas.currWidth * 4,
                    new Int32Rect((int)MoveRect2.X, (int)MoveRect2.Y, (int)MoveRect2.Width, (int)MoveRect2.Height),
                    copiedRect, (int)MoveRect2.Width * 4);
                // Writes into the existing currLayerData array instead of replacing the reference.
                for (int i = 0, j = PainterCanvas.currWidth * 4 * PainterCanvas.currHeight; i < j; i++)
                {
                    PainterCanvas.currLayerData[i] = lastResult[i];
                }
                WriteableBitmap dstBmp = new WriteableBitmap(PainterCanvas.currWidth, PainterCanvas.currHeight,
                    96.0, 96.0, PixelFormats.Bgra32, null);
                dstBmp.WritePixels(new Int32Rect(0, 0, PainterCanvas.currWidth, PainterCanvas.currHeight), lastResult, PainterCanvas.currWidth * 4, 0);
                dstBmp.Freeze();
                PainterCanvas.currImageCtrl.Source = dstBmp;
                PainterCanvas.currPreviewImage.Source = dstBmp;
                canvas.Strokes.Clear();
                // The undo record receives the before and after layer buffers, then the original
                // and final rectangles, then the layer index.
                GobalVariable.undoredo.SaveRetanglePaintHistory(GobalVariable.EditingDiary, GobalVariable.CurrentIndex, unChanged, lastResult,
                   new Int32Rect((int)Orignalrect.X, (int)Orignalrect.Y, (int)Orignalrect.Width, (int)Orignalrect.Height),
                   new Int32Rect((int)MoveRect2.X, (int)MoveRect2.Y, (int)MoveRect2.Width, (int)MoveRect2.Height),
                   layer);
                mMode = SelectMode.SelectRect;
                isDrag = false;
                return;
            }
            // Not moved: the layer is put back exactly as it was before lifting. lastResult still
            // equals the lift-time snapshot here, so the displayed bitmap matches it.
            for (int i = 0, j = PainterCanvas.currWidth * 4 * PainterCanvas.currHeight; i < j; i++)
            {
                PainterCanvas.currLayerData[i] = unChanged[i];
            }
            WriteableBitmap dstImage = new WriteableBitmap(PainterCanvas.currWidth, PainterCanvas.currHeight,
                96.0, 96.0, PixelFormats.Bgra32, null);
            dstImage.WritePixels(new Int32Rect(0, 0, PainterCanvas.currWidth, PainterCanvas.currHeight), lastResult, PainterCanvas.currWidth * 4, 0);
            dstImage.Freeze();
            PainterCanvas.currImageCtrl.Source = dstImage;
            PainterCanvas.currPreviewImage.Source = dstImage;
            canvas.Strokes.Clear();
            mMode = SelectMode.SelectRect;
            isDrag = false;
        }

        public override void Cancel()
        {
            // Performs the same restore as the unmoved branch of Clear, with no undo record even
            // if the selection was dragged.
            if (mMode != SelectMode.MoveSelectRectImage)
                return;
            for (int i = 0, j = PainterCanvas.currWidth * 4 * PainterCanvas.currHeight; i < j; i++)
            {
                PainterCanvas.currLayerData[i] = unChanged[i];
            }
            WriteableBitmap dstImage = new WriteableBitmap(PainterCanvas.currWidth, PainterCanvas.currHeight,
                96.0, 96.0, PixelFormats.Bgra32, null);
            dstImage.WritePixels(new Int32Rect(0, 0, PainterCanvas.currWidth, PainterCanvas.currHeight), lastResult, PainterCanvas.currWidth * 4, 0);
            dstImage.Freeze();
            PainterCanvas.currImageCtrl.Source = dstImage;
            PainterCanvas.currPreviewImage.Source = dstImage;
            canvas.Strokes.Clear();
            mMode = SelectMode.SelectRect;
            isDrag = false;
        }

        public override void OnLayerChanged(int layer)
        {
            // Commits any pending move before the index changes, so the pixels land on the old
            // layer and the undo record names the old layer.
            Clear();
            this.layer = layer;
        }

        #endregion

        #region 成员方法

        private void OnSelectDown(Point pt)
        {
            // Starts a new selection: any earlier outline is dropped and the drag anchor is
            // recorded.
            canvas.Strokes.Clear();
            lastStroke = null;
            basePoint = pt;
            basePointDown = true;
        }

        private void OnSelectMove(Point pt)
        {
            // Moves without a prior press are ignored.
            if (!basePointDown)
                return;
            if (lastStroke != null)
            {
                canvas.Strokes.Remove(lastStroke);
            }
            StylusPointCollection points = new StylusPointCollection();
            // Clamps the moving corner to [0, canvas.Width] x [0, canvas.Height]; the anchor
            // itself is not clamped.
            pt.X = pt.X > 0 ? pt.X : 0;
            pt.X = pt.X < canvas.Width ? pt.X : canvas.Width;
            pt.Y = pt.Y > 0 ? pt.Y : 0;
            pt.Y = pt.Y < canvas.Height ? pt.Y : canvas.Height;
            points.Add(new StylusPoint(basePoint.X, basePoint.Y, 0.5f));
            points.Add(new StylusPoint(pt.X, pt.Y, 0.5f));
            lastStroke = new RetrangleStroke(points, canvas.DefaultDrawingAttributes);
            canvas.Strokes.Add(lastStroke);
        }

        private void OnSelectUp(Point pt)
        {
            if (!basePointDown)
                return;
            if (lastStroke != null)
            {
                canvas.Strokes.Remove(lastStroke);
            }
            pt.X = pt.X > 0 ? pt.X : 0;
            pt.X = pt.X < canvas.Width ? pt.X : canvas.Width;
            pt.Y = pt.Y > 0 ? pt.Y : 0;
            pt.Y = pt.Y < canvas.Height ? pt.Y : canvas.Height;
            basePointDown = false;
            // Normalises the two corners into a rectangle of non-negative size: anchor (50,40) and
            // release (10,70) give X=10, Y=40, Width=40, Height=30.
            Orignalrect = new Rect(Math.Min(basePoint.X, pt.X), Math.Min(basePoint.Y, pt.Y),Math.Max(basePoint.X,pt.X)-Math.Min(basePoint.X,pt.X),Math.Max(basePoint.Y,pt.Y)-Math.Min(basePoint.Y,pt.Y));
            MoveRect1 = new Rect(Orignalrect.Left, Orignalrect.Top, Orignalrect.Width, Orignalrect.Height);
            MoveRect2 = new Rect(Orignalrect.Left, Orignalrect.Top, Orignalrect.Width, Orignalrect.Height);
            // A click without a drag gives a width or height under 1, so the tool stays in
            // SelectRect instead of lifting an empty area.
            if (Orignalrect.Width < 1 || Orignalrect.Height < 1)
            {
                canvas.Strokes.Clear();
                lastStroke = null;
                mMode = SelectMode.SelectRect;
                return;
            }
            mMode = SelectMode.MoveSelectRect;
            Turn2MoveImageMode();
        }

        private void OnSelectRightDown(Point pt)
        {
            
        }

        // 将选区切换到移动模式
        public void Turn2MoveImageMode()
        {
            // The shared bitmap is dropped first; if the mode is not MoveSelectRect, nothing is
            // lifted and only the mode changes.
            copyBitmap = null;
            if (mMode == SelectMode.MoveSelectRect)
            {
                // Three separate snapshots of the layer are taken before anything is cleared.
                unChanged = (byte[])PainterCanvas.currLayerData.Clone();
                tmpOriginal = (byte[])PainterCanvas.currLayerData.Clone();
                lastResult = (byte[])PainterCanvas.currLayerData.Clone();
                // The lifted rectangle uses a stride of Width*4; a 40x30 selection takes 4800
                // bytes.
                copiedRect = new byte[(int)MoveRect1.Width * 4 * (int)MoveRect1.Height];
                Copy(copiedRect, (int)MoveRect1.Width * 4,
                    new Int32Rect((int)MoveRect1.X, (int)MoveRect1.Y, (int)MoveRect1.Width, (int)MoveRect1.Height),
                    PainterCanvas.currLayerData, PainterCanvas.currWidth * 4);
                // Cleared pixels become all-zero BGRA, i.e. fully transparent, both in the working
                // background and in the live layer.
                ClearRect(tmpOriginal, MoveRect1);
                ClearRect(PainterCanvas.currLayerData, MoveRect1);
                copyBitmap = new WriteableBitmap((int)MoveRect1.Width, (int)MoveRect1.Height,
                    96.0, 96.0, PixelFormats.Bgra32, null);
                copyBitmap.WritePixels(new Int32Rect(0, 0, (int)MoveRect1.Width, (int)MoveRect1.Height), copiedRect, (int)MoveRect1.Width * 4, 0);
                copyBitmap.Freeze();//创建一个新的BITMAP
                StylusPointCollection points = new StylusPointCollection();
                points.Add(new StylusPoint(MoveRect1.X, MoveRect1.Y, 0.5f));
                points.Add(new StylusPoint(MoveRect1.Right, MoveRect1.Bottom, 0.5f));
                lastStroke = new SelectImageStroke(points, canvas.DefaultDrawingAttributes);
                canvas.Strokes.Add(lastStroke);
                // No drag has happened yet, so an immediate commit would take the restore branch
                // of Clear.
                IsRectMoved = false;
            }// 转换成MoveSelectRectImage模式
            mMode = SelectMode.MoveSelectRectImage;
            return;
        }

        private void OnImageDown(Point pt)
        {
            // A press inside the current selection starts a drag; a press anywhere else commits
            // through Clear.
            if (MoveRect2.Contains(pt))
            {
                moveBase = pt;
                isDrag = true;
                return;
            }
            Clear();
        }

        private void OnImageMove(Point pt)
        {
            // Cursor feedback runs on every move, whether or not a drag is in progress.
            if (MoveRect2.Contains(pt))
                canvas.Cursor = Cursors.Hand;
            else
                canvas.Cursor = Cursors.Arrow;
            if (isDrag && lastStroke != null)
            {
                IsRectMoved = true;
                // The offset from the press point is applied to MoveRect1, the rectangle at drag
                // start, so offsets do not accumulate: MoveRect1 at (10,40), a press at (20,50)
                // and the pointer at (35,45) put MoveRect2 at (25,35).
                double dx = pt.X - moveBase.X;
                double dy = pt.Y - moveBase.Y;
                MoveRect2 = new Rect(MoveRect1.Left + dx, MoveRect1.Top + dy, MoveRect1.Width, MoveRect1.Height);
                canvas.Strokes.Remove(lastStroke);
                StylusPointCollection points = new StylusPointCollection();
                points.Add(new StylusPoint(MoveRect2.Left, MoveRect2.Top, 0.5f));
                points.Add(new StylusPoint(MoveRect2.Right, MoveRect2.Bottom, 0.5f));
                lastStroke = new SelectImageStroke(points, canvas.DefaultDrawingAttributes);
                canvas.Strokes.Add(lastStroke);
            }
        }

        private void OnImageUp(Point pt)
        {
            // Makes the dropped position the base for the next drag.
            MoveRect1 = new Rect(MoveRect2.Left, MoveRect2.Top, MoveRect2.Width, MoveRect2.Height);
            isDrag = false;
        }

        private void OnImageRightDown(Point pt)
        {
            // A right-click inside a selection that has been dragged commits it; anywhere else, or
            // before any drag, the layer is restored.
            if (MoveRect2.Contains(pt)&&IsRectMoved )
                Clear();
            else
                Cancel();
            canvas.Cursor = Cursors.Arrow;
        }

        #endregion

        #region 像素操作

        /// <summary>
        /// Composites a source rectangle over dst with the source-over alpha formula and clips it
        /// to the layer size. Rows and columns off the top or left are skipped through startY and
        /// startX; those past the bottom or right are cut through endY and endX.
        /// </summary>
        private void BlendRect2Bitmap(byte[] dst, int DStride, Int32Rect rect, byte[] source, int SStride)
        {
            int dstOffset, srcOffset;
            int dstY = rect.Y, dstX = rect.X;
            // The destination start is clamped into the layer, so a negative rect.X becomes 0; the
            // index term 4*k - startX*4 then lines up the first kept source column with it.
            dstX = dstX > 0 ? dstX : 0;
            dstX = dstX < PainterCanvas.currWidth ? dstX : PainterCanvas.currWidth;
            dstY = dstY > 0 ? dstY : 0;
            dstY = dstY < PainterCanvas.currHeight ? dstY : PainterCanvas.currHeight;
            int startY = 0, endY = rect.Height;
            if (rect.Y < 0)
            {
                startY = -rect.Y;
            }
            else if (endY + rect.Y > PainterCanvas.currHeight)
            {
                endY = PainterCanvas.currHeight - rect.Y;
            }
            int startX = 0, endX = rect.Width;
            if (rect.X < 0)
            {
                startX = -rect.X;
            }
            else if (endX + rect.X > PainterCanvas.currWidth)
            {
                endX = PainterCanvas.currWidth - rect.X;
            }
            int i, j;
            for (i = startY, j = dstY; i < endY; ++i, ++j)
            {
                dstOffset = j * DStride + dstX * 4;
                srcOffset = i * SStride;
                for (int k = startX; k < endX; ++k)
                {
                    // Fully transparent source pixels leave dst untouched; this also keeps outA
                    // above zero, so the division below is defined.
                    if (source[srcOffset + 4 * k + 3] != 0)
                    {
                        double dstAlpha = dst[dstOffset + 4 * k - startX * 4 + 3] / 255.0;
                        double srcAlpha = source[srcOffset + 4 * k + 3] / 255.0;
                        // Example: dst alpha 255 with src alpha 128 gives outA 1.0 and srcPercent
                        // about 0.5, an even mix; dst alpha 0 gives outA equal to srcAlpha and
                        // srcPercent 1, so the source colour is copied.
                        double outA = dstAlpha + srcAlpha - dstAlpha * srcAlpha;
                        double srcPercent = srcAlpha / outA;
                        double dstPercent = 1.0 - srcPercent;
                        dst[dstOffset + 4 * k - startX * 4] = (byte)(dst[dstOffset + 4 * k - startX * 4] * dstPercent + srcPercent * source[srcOffset + k * 4]);
                        dst[dstOffset + 4 * k - startX * 4 + 1] = (byte)(dst[dstOffset + 4 * k - startX * 4 + 1] * dstPercent + srcPercent * source[srcOffset + k * 4 + 1]);
                        dst[dstOffset + 4 * k - startX * 4 + 2] = (byte)(dst[dstOffset + 4 * k - startX * 4 + 2] * dstPercent + srcPercent * source[srcOffset + k * 4 + 2]);
                        // The stored alpha is truncated: outA 0.75 becomes 191.
                        dst[dstOffset + 4 * k - startX * 4 + 3] = (byte)(outA * 255.0);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same clipping as BlendRect2Bitmap but copies the source bytes verbatim, alpha
        /// included, with no blending.
        /// </summary>
        private void DrawRect2Bitmap(byte[] dst, int DStride, Int32Rect rect, byte[] source, int SStride)
        {
            int dstOffset, srcOffset;
            int dstY = rect.Y, dstX = rect.X;
            dstX = dstX > 0 ? dstX : 0;
            dstX = dstX < PainterCanvas.currWidth ? dstX : PainterCanvas.currWidth;
            dstY = dstY > 0 ? dstY : 0;
            dstY = dstY < PainterCanvas.currHeight ? dstY : PainterCanvas.currHeight;
            int startY = 0, endY = rect.Height;
            if (rect.Y < 0)
            {
                startY = -rect.Y;
            }
            else if (endY + rect.Y > PainterCanvas.currHeight)
            {
                endY = PainterCanvas.currHeight - rect.Y;
            }
            int startX = 0, endX = rect.Width;
            if (rect.X < 0)
            {
                startX = -rect.X;
            }
            else if (endX + rect.X > PainterCanvas.currWidth)
            {
                endX = PainterCanvas.currWidth - rect.X;
            }
            int i, j;
            for (i = startY, j = dstY; i < endY; ++i, ++j)
            {
                dstOffset = j * DStride + dstX * 4;
                srcOffset = i * SStride;
                for (int k = startX * 4; k < endX * 4; ++k)
                {
                    dst[dstOffset + k - startX * 4] = source[srcOffset + k];
                }
            }
        }

        /// <summary>
        /// Copies rect.Height rows of DStride bytes each, starting at (rect.X, rect.Y) in source.
        /// There is no clipping, so the rectangle must lie inside source, and DStride should be
        /// rect.Width*4.
        /// </summary>
        private void Copy(byte[] dst, int DStride, Int32Rect rect, byte[] source, int SStride)
        {
            int dstOffset, srcOffset;
            for (int i = 0, y = rect.Y; i < rect.Height; ++i, ++y)
            {
                dstOffset = i * DStride;
                srcOffset = y * SStride + rect.X * 4;
                for (int j = 0; j < DStride; ++j)
                {
                    dst[dstOffset + j] = source[srcOffset + j];
                }
            }
        }

        /// <summary>
        /// Builds the shared frozen bitmap from a rectangle of the current layer without clearing
        /// that area.
        /// </summary>
        private void CopyRect(Rect rect, int layer)
        {
            byte[] copiedRects = new byte[(int)rect.Width * 4 * (int)rect.Height];
            Copy(copiedRects, (int)rect.Width * 4,
                    new Int32Rect((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height),
                    PainterCanvas.currLayerData, PainterCanvas.currWidth * 4);
            copyBitmap = new WriteableBitmap((int)rect.Width, (int)rect.Height,
                   96.0, 96.0, PixelFormats.Bgra32, null);
            copyBitmap.WritePixels(new Int32Rect(0, 0, (int)rect.Width, (int)rect.Height), copiedRects, (int)rect.Width * 4, 0);
            copyBitmap.Freeze();
        }

        private void ClearRect(byte[] dst, Rect rect)
        {
            ClearRect(dst, PainterCanvas.currWidth * 4, rect);
        }

        /// <summary>
        /// Zeroes all four bytes of every pixel in the rectangle; coordinates are truncated to
        /// integers and not clipped.
        /// </summary>
        private void ClearRect(byte[] dst, int DStride, Rect rect)
        {
            int buf;
            for (int i = (int)rect.Y; i < (int)rect.Bottom; ++i)
            {
                //i=y,j=x
                buf = i * DStride + (int)rect.X * 4;
                for (int j = 0; j < (int)rect.Width; ++j)
                {
                    dst[buf + j * 4] = 0;
                    dst[buf + j * 4 + 1] = 0;
                    dst[buf + j * 4 + 2] = 0;
                    dst[buf + j * 4 + 3] = 0;
                }
            }
        }

        #endregion
    }
}

/*
 * Lets the user place an image on the painting canvas, move and resize it with the pointer, then
 * merge it into the current layer. A constructor loads the image, sets its first rectangle and
 * adds two strokes: the image preview to canvas and its outline to topmost. OnDown picks a corner,
 * an edge or the interior as the drag mode. OnMove rebuilds both strokes, turning the rectangle
 * fixed at drag start (MoveRect1) into the live one (MoveRect2), and OnUp makes the live rectangle
 * the new start. A left click outside the image or a right click inside it calls Clear, which
 * scales the image to MoveRect2, alpha-blends it into PainterCanvas.currLayerData, shows the
 * result and records undo history; a right click outside or Cancel drops the image without
 * touching the layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DiaryNameSpace
{
    /// <summary>
    /// Holds one image per instance: isImageOk is set true only in the constructors, so once Clear
    /// or CancelInsert has run the tool stays inert.
    /// </summary>
    public class ImageInsertTool : Tool
    {
        /// <summary>
        /// Smallest width and height, in pixels, that an edge or corner drag can shrink the image
        /// to; the Process methods clamp against them.
        /// </summary>
        private const int MinImageWidth = 10;
        private const int MinImageHeight = 10;

        /// <summary>
        /// Layer index handed to the undo history in Clear; OnLayerChanged keeps it current.
        /// </summary>
        private int layer;
        /// <summary>
        /// The image being placed, kept at its own size; it is scaled to MoveRect2 only when Clear
        /// commits, and set to null afterwards.
        /// </summary>
        private WriteableBitmap inputImage;
        /// <summary>
        /// canvas shows the image preview stroke and receives the cursor changes; topmost holds
        /// only the outline rectangle, so its strokes are cleared wholesale on each update.
        /// </summary>
        private DtCanvas canvas;
        private InkCanvas topmost;
        /// <summary>
        /// The first cursor shows while hovering over the interior and after a move ends; the
        /// second shows while the image is being moved.
        /// </summary>
        private Cursor OnSelectCursor = CursorFactory.GetPanToolCursor();
        private Cursor OnMoveSelectedCurosr = CursorFactory.GetPanToolCursorMouseDown();
        /// <summary>
        /// Rectangle as it was when the current drag began. The Process methods compute from it on
        /// every move, so a drag is measured from its start rather than added up step by step; OnUp
        /// copies MoveRect2 into it.
        /// </summary>
        private Rect MoveRect1;
        /// <summary>
        /// Live rectangle: it is drawn, hit-tested by the IsNear methods, and gives Clear the size
        /// and position to commit.
        /// </summary>
        private Rect MoveRect2;
        /// <summary>
        /// Reused buffer for the two corners of the outline; each stroke receives a Clone, so the
        /// buffer can be refilled without changing strokes already added.
        /// </summary>
        StylusPointCollection spc = new StylusPointCollection();
        /// <summary>
        /// The image stroke currently on canvas, removed and replaced on each update so that only
        /// one preview exists.
        /// </summary>
        ImageInsertStroke lastStroke;
        /// <summary>
        /// False until a load succeeds, and false again after Clear or CancelInsert. While false,
        /// every pointer handler returns true at once.
        /// </summary>
        private bool isImageOk;
        /// <summary>
        /// Clear records history and refreshes the preview for this index, even if the current
        /// index changes while the image is being placed.
        /// </summary>
        private int SelectIndex; //插入图片时记下来的图片下标


        /// <summary>
        /// Loads imgFile through GetRegularInputImage; any exception during loading shows a message
        /// box and leaves the tool inert with no strokes added. On success, GetOrignalRect fits the
        /// image into the canvas at the origin.
        /// </summary>
        public ImageInsertTool(string imgFile, DtCanvas canvas, InkCanvas topmost, int layer)
        {
            this.canvas = canvas;
            this.layer = layer;
            this.topmost = topmost;
            try
            {
                inputImage = this.GetRegularInputImage(imgFile);
                isImageOk = true;

            }
            catch (Exception)
            {
                MessageBox.Show("该图片已经损坏","温馨提示");
                isImageOk = false;
                return;
            }
            this.SelectIndex = GobalVariable.CurrentIndex;//原始图片

            // Both rectangles start equal, so the first drag measures from the placed size; the
            // outline corners below run from the origin to that size.
            MoveRect1 = this.GetOrignalRect(inputImage.Width, inputImage.Height);
            MoveRect2 = this.GetOrignalRect(inputImage.Width, inputImage.Height);

            this.spc.Clear();
            this.spc.Add(new StylusPoint(0, 0, 0f));
            this.spc.Add(new StylusPoint(MoveRect1.Width, MoveRect1.Height, 0f));

            this.lastStroke = new ImageInsertStroke(spc.Clone(), this.canvas.DefaultDrawingAttributes, inputImage, MoveRect2);
            this.canvas.Strokes.Add(lastStroke);
            this.topmost.Strokes.Add(new RetrangleStroke(spc.Clone(), this.canvas.DefaultDrawingAttributes));

        }

        /// <summary>
        /// Gives the first size of a loaded image, placed at the origin. An image no larger than
        /// the canvas either way keeps its size. Other images are scaled to the canvas with the
        /// width/height ratio kept. On 800 x 600, a 2000 x 1000 image has ratiox 2.5 &gt; ratioy
        /// 1.67, so it becomes 800 x 400.
        /// </summary>
        private Rect GetOrignalRect(double width, double height)
        {
            if (width <= PainterCanvas.currWidth && height <= PainterCanvas.currHeight)
            {
                return new Rect(0, 0, width, height);
            }

            double ratio, ratiox, ratioy;
            // Both sides too large: the side that overflows more decides the scale, so the other
            // side ends up inside the canvas as well.
            if (width > PainterCanvas.currWidth && height > PainterCanvas.currHeight)
            {
                ratio = width / height;
                ratiox = width / PainterCanvas.currWidth;
                ratioy = height / PainterCanvas.currHeight;
                if (ratiox > ratioy)
                {
                    return new Rect(0, 0, PainterCanvas.currWidth, PainterCanvas.currWidth / ratio);
                }
                else
                {
                    return new Rect(0, 0, PainterCanvas.currHeight * ratio, PainterCanvas.currHeight);
                }
            }

            double ratio2;
            // Only the width overflows: fit to the canvas width. On 800 x 600, a 1000 x 300 image
            // becomes 800 x 240.
            if (width > PainterCanvas.currWidth)
            {
                ratio2 = width / height;
                return new Rect(0, 0, PainterCanvas.currWidth, PainterCanvas.currWidth / ratio2);
            }

            // Only the height overflows: fit to the canvas height. On 800 x 600, a 400 x 1200
            // image becomes 200 x 600.
            double rati = width / height;
            return new Rect(0, 0, PainterCanvas.currHeight * rati, PainterCanvas.currHeight);

        }

        /// <summary>
        /// Uses the bitmap as given, with no format or DPI conversion and no fitting to the canvas.
        /// The rectangle takes the bitmap's pixel size at the origin, so a bitmap larger than the
        /// canvas starts partly outside it.
        /// </summary>
        public ImageInsertTool(WriteableBitmap bitmap, DtCanvas canvas, InkCanvas topmost, int layer)
        {
            this.SelectIndex = GobalVariable.CurrentIndex;
            this.canvas = canvas;
            this.layer = layer;
            this.topmost = topmost;
            try
            {
                inputImage = bitmap;
                isImageOk = true;
            }
            catch (Exception)
            {
                MessageBox.Show("该图片已经损坏", "温馨提示");
                isImageOk = false;
                return;
            }
            this.MoveRect1 = new Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight);
            this.MoveRect2 = new Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight);

            this.spc.Add(new StylusPoint(0, 0, 0f));
            this.spc.Add(new StylusPoint(bitmap.PixelWidth, bitmap.PixelHeight, 0f));

            this.lastStroke = new ImageInsertStroke(spc.Clone(), this.canvas.DefaultDrawingAttributes, inputImage, MoveRect2);
            this.canvas.Strokes.Add(lastStroke);
            this.topmost.Strokes.Add(new RetrangleStroke(spc.Clone(), this.canvas.DefaultDrawingAttributes));
        }

        /// <summary>
        /// Returns a frozen Bgra32 bitmap at 96 DPI. Clear and BlendRect2Bitmap read four bytes per
        /// pixel in B, G, R, A order. At 96 DPI, WPF's Width and Height equal PixelWidth and
        /// PixelHeight, which GetOrignalRect, Clear and GetTransformBitmap rely on when they treat
        /// Width and Height as pixel counts.
        /// </summary>
        private WriteableBitmap GetRegularInputImage(string file)
        {
            WriteableBitmap input = new WriteableBitmap(new BitmapImage(new Uri(file)));
            if (input.Format != PixelFormats.Bgra32)
            {
                input = new WriteableBitmap(new FormatConvertedBitmap(input, PixelFormats.Bgra32, null, 0));
            }
            // At 192 DPI a 400-pixel-wide image reports Width 200; rebuilding the same pixels at
            // 96 DPI makes it report 400.
            if (input.DpiX != 96 || input.DpiY != 96)
            {
                byte[] data = new byte[input.BackBufferStride * input.PixelHeight];
                input.CopyPixels(new Int32Rect(0, 0, input.PixelWidth, input.PixelHeight), data, input.BackBufferStride, 0);
                input = new WriteableBitmap(BitmapSource.Create(input.PixelWidth, input.PixelHeight, 96, 96, PixelFormats.Bgra32, null, data, input.BackBufferStride));
            }

            input.Freeze();
            return input;
        }

        /// <summary>
        /// Drag mode chosen by OnDown: a corner sets one vertical and one horizontal flag, an edge
        /// sets one flag, and the interior sets Drag. basePoint is the pointer position where a
        /// move began.
        /// </summary>
        private bool UpDrag = false;
        private bool downDrag = false;
        private bool leftDrag = false;
        private bool rightDrag = false;
        private bool Drag = false;
        private Point basePoint;

        /// <summary>
        /// Chooses the drag mode from where the pointer goes down and leaves the work to OnMove.
        /// Corners are tested before edges because a corner hit also passes both edge tests. With
        /// MoveRect2 at (100, 100, 200, 150), the point (102, 103) is a top-left corner drag, while
        /// (98, 103) fails the top-line test and is a left-edge drag.
        /// </summary>
        public override bool OnDown(Point pt)
        {
            if (!isImageOk)
            {
                return true;
            }

            // Dropping the fraction makes the hit tests, and the edges later set from this point,
            // use whole-pixel coordinates.
            pt.X = (int)pt.X;
            pt.Y = (int)pt.Y;

            // All flags are reset first so that no mode from an earlier drag lingers.
            UpDrag = false;
            downDrag = false;
            leftDrag = false;
            rightDrag = false;
            Drag = false;

            if (IsNearLeftTop(pt))
            {
                UpDrag = true;
                leftDrag = true;
                return false;
            }
            if (IsNearRightBottom(pt))
            {
                downDrag = true;
                rightDrag = true;
                return false;
            }
            if (IsNearLeftBottom(pt))
            {
                downDrag = true;
                leftDrag = true;
                return false;
            }
            if (IsNearRightTop(pt))
            {
                UpDrag = true;
                rightDrag = true;
                return false;
            }

            if (IsNearUpLine(pt))
            {
                UpDrag = true;
                return false;
            }
            if (IsNearBottonLine(pt))
            {
                downDrag = true;
                return false;
            }
            if (IsNearLeftLine(pt))
            {
                leftDrag = true;
                return false;
            }
            if (IsNearRightLine(pt))
            {
                rightDrag = true;
                return false;
            }

            // Inside but away from the edges: a whole-image move, measured from basePoint.
            if (MoveRect2.Contains(pt))
            {
                Drag = true;
                basePoint = pt;
                return false;
            }

            // A press outside the image commits it into the layer. Afterwards isImageOk is false,
            // and this returns true, the same value every handler gives when no image is active.
            this.Clear();

            return true;
        }

        /// <summary>
        /// While a mode is active, each move rebuilds the preview; otherwise it only sets the
        /// cursor OnDown's choice would match at this point. It returns false whenever an image is
        /// active.
        /// </summary>
        public override bool OnMove(Point pt)
        {
            if (!isImageOk)
            {
                return true;
            }
            pt.X = (int)pt.X;
            pt.Y = (int)pt.Y;

            if (UpDrag || downDrag || leftDrag || rightDrag || Drag)
            {
                // Paired flags are checked before single ones, since a corner sets two flags and
                // would otherwise fall into an edge branch.
                if (UpDrag && leftDrag)
                {
                    ProcessLeftTopMove(pt);
                }
                else if (UpDrag && rightDrag)
                {
                    ProcessRightTopMove(pt);
                }
                else if (downDrag && leftDrag)
                {
                    ProcessLeftBottomMove(pt);
                }
                else if (downDrag && rightDrag)
                {
                    ProcessRightBottomMove(pt);
                }
                else if (UpDrag)
                {
                    ProcessUpMove(pt);
                }
                else if (downDrag)
                {
                    ProcessDownMove(pt);
                }
                else if (leftDrag)
                {
                    ProcessLeftMove(pt);
                }
                else if (rightDrag)
                {
                    ProcessRightMove(pt);
                }
                else
                {
                    canvas.Cursor = OnMoveSelectedCurosr;
                    ProcessMove(pt);
                }

                return false;
            }

            // Hover feedback: diagonal cursors for corners, vertical or horizontal ones for edges,
            // the select cursor inside and the arrow outside.
            if (IsNearLeftTop(pt) || IsNearRightBottom(pt))
            {
                canvas.Cursor = Cursors.SizeNWSE;
            }
            else if (IsNearLeftBottom(pt) || IsNearRightTop(pt))
            {
                canvas.Cursor = Cursors.SizeNESW;
            }
            else if (IsNearUpLine(pt) || IsNearBottonLine(pt))
            {
                canvas.Cursor = Cursors.SizeNS;
            }
            else if (IsNearLeftLine(pt) || IsNearRightLine(pt))
            {
                canvas.Cursor = Cursors.SizeWE;
            }
            else if (MoveRect2.Contains(pt))
            {
                canvas.Cursor = OnSelectCursor;
            }
            else
            {
                canvas.Cursor = Cursors.Arrow;
            }

            return false;
        }

        /// <summary>
        /// Ends a drag. Copying MoveRect2 into MoveRect1 makes the next drag start from where this
        /// one left the image; without it, the image would jump back to its earlier rectangle on
        /// the next move.
        /// </summary>
        public override bool OnUp(Point pt)
        {
            if (!isImageOk)
            {
                return true;
            }

            if (Drag)
            {
                this.canvas.Cursor = OnSelectCursor;
            }

            pt.X = (int)pt.X;
            pt.Y = (int)pt.Y;

            UpDrag = false;
            downDrag = false;
            leftDrag = false;
            rightDrag = false;
            Drag = false;

            this.MoveRect1 = new Rect(MoveRect2.X, MoveRect2.Y, MoveRect2.Width, MoveRect2.Height);

            return false;
        }

        /// <summary>
        /// Right button: inside the image it commits, as a left click outside does; outside it
        /// discards the image without touching the layer.
        /// </summary>
        public override bool OnRightDown(Point pt)
        {
            if (!isImageOk)
            {
                return true;
            }

            canvas.Cursor = Cursors.Arrow;

            if (MoveRect2.Contains(pt))
            {
                this.Clear();
            }
            else
            {
                CancelInsert();
            }

            return false;
        }

        /// <summary>
        /// Commits the image: scales it to MoveRect2, blends it into PainterCanvas.currLayerData,
        /// shows the result and records the changed area for undo. The strokes are cleared and the
        /// tool made inert even when inputImage is already null.
        /// </summary>
        public override void Clear()
        {
            if (inputImage != null)
            {
                // The row stride Width * 4 below treats Width as a count of four-byte pixels, the
                // form GetRegularInputImage produces.
                this.inputImage = GetTransformBitmap(MoveRect2.Width, MoveRect2.Height);
                Byte[] inputData = new byte[(int)inputImage.Width * 4 * (int)inputImage.Height];
                inputImage.CopyPixels(new Int32Rect(0, 0, (int)inputImage.Width, (int)inputImage.Height), inputData, (int)inputImage.Width * 4, 0);
                // The target rectangle starts at MoveRect2's top-left, truncated to whole pixels,
                // and may reach outside the canvas; BlendRect2Bitmap clips it.
                BlendRect2Bitmap(PainterCanvas.currLayerData, PainterCanvas.currWidth * 4, new Int32Rect((int)MoveRect2.X, (int)MoveRect2.Y, (int)inputImage.Width, (int)inputImage.Height), inputData, (int)inputImage.Width * 4);

                //更新图片显示（显示所有的图元）
                WriteableBitmap temBitmap = new WriteableBitmap(PainterCanvas.currWidth, PainterCanvas.currHeight, 96, 96, PixelFormats.Bgra32, null);

                //对位图设置所有数据
                temBitmap.WritePixels(
                        new Int32Rect(0, 0, PainterCanvas.currWidth, PainterCanvas.currHeight),
                        PainterCanvas.currLayerData, PainterCanvas.currWidth * 4, 0);

                // The same frozen bitmap then serves as the source of both the canvas image
                // control and the preview image.
                temBitmap.Freeze();

                //封装图片
                PainterCanvas.currImageCtrl.Source = temBitmap;
                PainterCanvas.currPreviewImage.Source = temBitmap;



                //更改currentBitmap.此为上一步操作结果数据
                inputImage = null;


                //撤销恢复机制函数段
                int XCoord = (int)(MoveRect2.X - 1 < 0 ? 0 : MoveRect2.X - 1);
                int YCoord = (int)(MoveRect2.Y - 1 < 0 ? 0 : MoveRect2.Y - 1);
                // The undo area is MoveRect2 grown by one pixel on each side and clipped to the
                // canvas. With X = 750 and Width = 100 on an 800-wide canvas, XCoord is 749 and
                // 749 + 102 passes 800, so CutWidth is 51.
                int CutWidth = (XCoord + (int)MoveRect2.Width + 2) > PainterCanvas.currWidth ? PainterCanvas.currWidth - XCoord : (int)MoveRect2.Width + 2;
                int CutHeight = (YCoord + (int)MoveRect2.Height + 2) > PainterCanvas.currHeight ? PainterCanvas.currHeight - YCoord : (int)MoveRect2.Height + 2;

                // A negative size means the rectangle starts past the right or bottom edge. Then
                // nothing was blended or is recorded, and the image is dropped as on a cancel.
                if (CutWidth < 0 || CutHeight < 0)
                {
                    CancelInsert();
                    return;
                }

                // SavePaintHistory receives both buffers before CopyPixelData runs on the same
                // rectangle, so it sees them as they stand before that copy; the entry is tied to
                // SelectIndex and the current layer.
                GobalVariable.undoredo.SavePaintHistory(GobalVariable.EditingDiary, this.SelectIndex, PainterCanvas.currBackBufData, PainterCanvas.currLayerData, new Int32Rect(XCoord, YCoord, CutWidth, CutHeight), this.layer);


                PaintTools.GraphicUtils.CopyPixelData(PainterCanvas.currBackBufData, PainterCanvas.currLayerData, PainterCanvas.currBitmap.BackBufferStride, new Int32Rect(XCoord, YCoord, CutWidth, CutHeight));

                GobalVariable.EditingDiary.UpdatePreview(this.SelectIndex, -1);
            }

            canvas.Strokes.Clear();
            topmost.Strokes.Clear();
            lastStroke = null;

            isImageOk = false;
        }

        /// <summary>
        /// Discards the image as CancelInsert does; the layer data is left as it was.
        /// </summary>
        public override void Cancel()
        {
            this.CancelInsert();
        }

        /// <summary>
        /// Only changes the layer recorded for the undo entry; the image and its rectangles stay as
        /// they are.
        /// </summary>
        public override void OnLayerChanged(int layer)
        {
            this.layer = layer;
        }



        /// <summary>
        /// Removes both strokes and drops the image with no blend and no history entry; the tool is
        /// inert afterwards, as after Clear.
        /// </summary>
        public void CancelInsert()
        {
            canvas.Strokes.Clear();
            topmost.Strokes.Clear();
            lastStroke = null;
            inputImage = null;
            isImageOk = false;
        }

        /// <summary>
        /// Moves the top edge to the pointer while the bottom stays fixed. movey is clamped to 0
        /// and to Bottom - MinImageHeight. With MoveRect1 = (0, 100, 200, 150), a pointer at y 245
        /// gives top 240 and height 10, and y -5 gives top 0 and height 250.
        /// </summary>
        public void ProcessUpMove(Point pt)
        {
            double movey = pt.Y;

            movey = movey > 0 ? movey : 0;
            movey = movey < MoveRect1.Bottom - MinImageHeight ? movey : MoveRect1.Bottom - MinImageHeight;

            this.MoveRect2 = new Rect(MoveRect1.X, movey, MoveRect1.Width, MoveRect1.Bottom - movey);

            // The old image stroke is swapped out and the outline cleared, so exactly one of each
            // is on screen; every Process method repeats this sequence.
            if (lastStroke != null)
            {
                this.canvas.Strokes.Remove(lastStroke);
            }

            this.topmost.Strokes.Clear();
            // The image stroke is made before spc is refilled, so it receives the previous
            // corners, while the new rectangle reaches it as MoveRect2; only the outline gets the
            // new corners.
            this.lastStroke = new ImageInsertStroke(spc.Clone(), canvas.DefaultDrawingAttributes, inputImage, MoveRect2);
            this.canvas.Strokes.Add(lastStroke);

            this.spc.Clear();
            this.spc.Add(new StylusPoint(MoveRect2.TopLeft.X, MoveRect2.TopLeft.Y, 0f));
            this.spc.Add(new StylusPoint(MoveRect2.BottomRight.X, MoveRect2.BottomRight.Y, 0f));

            this.topmost.Strokes.Add(new RetrangleStroke(spc.Clone(), canvas.DefaultDrawingAttributes));
        }

        /// <summary>
        /// Moves the bottom edge while the top stays fixed. The pointer y is capped at the canvas
        /// height, then raised to at least Top + MinImageHeight, so if the two limits clash the
        /// minimum height wins.
        /// </summary>
        public void ProcessDownMove(Point pt)
        {
            double movey = pt.Y;

            movey = movey < PainterCanvas.currHeight ? movey : PainterCanvas.currHeight;
            movey = movey > MoveRect1.Top + MinImageHeight ? movey : MoveRect1.Top + MinImageHeight;

            this.MoveRect2 = new Rect(MoveRect1.X, this.MoveRect2.Top, MoveRect1.Width, movey - MoveRect1.Top);

            if (lastStroke != null)
            {
                this.canvas.Strokes.Remove(lastStroke);
            }

            this.topmost.Strokes.Clear();
            this.lastStroke = new ImageInsertStroke(spc.Clone(), canvas.DefaultDrawingAttributes, inputImage, MoveRect2);
            this.canvas.Strokes.Add(lastStroke);

            this.spc.Clear();
            this.spc.Add(new StylusPoint(MoveRect2.TopLeft.X, MoveRect2.TopLeft.Y, 0f));
            this.spc.Add(new StylusPoint(MoveRect2.BottomRight.X, MoveRect2.BottomRight.Y, 0f));

            this.topmost.Strokes.Add(new RetrangleStroke(spc.Clone(), canvas.DefaultDrawingAttributes));
        }

        /// <summary>
        /// Moves the left edge while the right stays fixed, clamping x to 0 and to Right -
        /// MinImageWidth. With MoveRect1's Right at 300, a pointer at x 295 gives x 290 and width
        /// 10.
        /// </summary>
        public void ProcessLeftMove(Point pt)
        {
            double movex = pt.X;

            movex = movex > 0 ? movex : 0;
            movex = movex < MoveRect1.Right - MinImageWidth ? movex : MoveRect1.Right - MinImageWidth;

            this.MoveRect2 = new Rect(movex, MoveRect1.Y, MoveRect1.Right - movex, MoveRect1.Height);

            if (lastStroke != null)
            {
                this.canvas.Strokes.Remove(lastStroke);
            }

            this.topmost.Strokes.Clear();
            this.lastStroke = new ImageInsertStroke(spc.Clone(), canvas.DefaultDrawingAttributes, inputImage, MoveRect2);
            this.canvas.Strokes.Add(lastStroke);

            this.spc.Clear();
            this.spc.Add(new StylusPoint(MoveRect2.TopLeft.X, MoveRect2.TopLeft.Y, 0f));
            this.spc.Add(new StylusPoint(MoveRect2.BottomRight.X, MoveRect2.BottomRight.Y, 0f));

            this.topmost.Strokes.Add(new RetrangleStroke(spc.Clone(), canvas.DefaultDrawingAttributes));
        }

        /// <summary>
        /// Moves the right edge while the left stays fixed. x is capped at the canvas width, then
        /// kept at least MinImageWidth past Left.
        /// </summary>
        public void ProcessRightMove(Point pt)
        {
            double movex = pt.X;

            movex = movex < PainterCanvas.currWidth ? movex : PainterCanvas.currWidth;
            movex = movex > MoveRect1.Left + MinImageWidth ? movex : MoveRect1.Left + MinImageWidth;

            this.MoveRect2 = new Rect(MoveRect1.X, MoveRect1.Y, movex - MoveRect1.Left, MoveRect1.Height);

            if (lastStroke != null)
            {
                this.canvas.Strokes.Remove(lastStroke);
            }

            this.topmost.Strokes.Clear();
            this.lastStroke = new ImageInsertStroke(spc.Clone(), canvas.DefaultDrawingAttributes, inputImage, MoveRect2);
            this.canvas.Strokes.Add(lastStroke);

            this.spc.Clear();
            this.spc.Add(new StylusPoint(MoveRect2.TopLeft.X, MoveRect2.TopLeft.Y, 0f));
            this.spc.Add(new StylusPoint(MoveRect2.BottomRight.X, MoveRect2.BottomRight.Y, 0f));

            this.topmost.Strokes.Add(new RetrangleStroke(spc.Clone(), canvas.DefaultDrawingAttributes));
        }

        /// <summary>
        /// Applies the top-edge and left-edge clamps together, so the bottom-right corner stays
        /// put.
        /// </summary>
        public void ProcessLeftTopMove(Point pt)
        {
            double movex = pt.X;
            double movey = pt.Y;

            movey = movey > 0 ? movey : 0;
            movey = movey < MoveRect1.Bottom - MinImageHeight ? movey : MoveRect1.Bottom - MinImageHeight;

            movex = movex > 0 ? movex : 0;
            movex = movex < MoveRect1.Right - MinImageWidth ? movex : MoveRect1.Right - MinImageWidth;

            this.MoveRect2 = new Rect(movex, movey, MoveRect1.Right - movex, MoveRect1.Bottom - movey);

            if (lastStroke != null)
            {
                this.canvas.Strokes.Remove(lastStroke);
            }

            this.topmost.Strokes.Clear();
            this.lastStroke = new ImageInsertStroke(spc.Clone(), canvas.DefaultDrawingAttributes, inputImage, MoveRect2);
            this.canvas.Strokes.Add(lastStroke);

            this.spc.Clear();
            this.spc.Add(new StylusPoint(MoveRect2.TopLeft.X, MoveRect2.TopLeft.Y, 0f));
            this.spc.Add(new StylusPoint(MoveRect2.BottomRight.X, MoveRect2.BottomRight.Y, 0f));

            this.topmost.Strokes.Add(new RetrangleStroke(spc.Clone(), canvas.DefaultDrawingAttributes));
        }

        /// <summary>
        /// Left-edge clamp on x and bottom-edge clamp on y, so the top-right corner stays put. The
        /// top is read from MoveRect2, which keeps MoveRect1's top throughout this drag.
        /// </summary>
        public void ProcessLeftBottomMove(Point pt)
        {

            double movex = pt.X;
            double movey = pt.Y;

            movex = movex > 0 ? movex : 0;
            movex = movex < MoveRect1.Right - MinImageWidth ? movex : MoveRect1.Right - MinImageWidth;

            movey = movey < PainterCanvas.currHeight ? movey : PainterCanvas.currHeight;
            movey = movey > MoveRect1.Top + MinImageHeight ? movey : MoveRect1.Top + MinImageHeight;

            this.MoveRect2 = new Rect(movex, this.MoveRect2.Top, MoveRect1.Right - movex, movey - MoveRect1.Top);

            if (lastStroke != null)
            {
                this.canvas.Strokes.Remove(lastStroke);
            }

            this.topmost.Strokes.Clear();
            this.lastStroke = new ImageInsertStroke(spc.Clone(), canvas.DefaultDrawingAttributes, inputImage, MoveRect2);
            this.canvas.Strokes.Add(lastStroke);

            this.spc.Clear();
            this.spc.Add(new StylusPoint(MoveRect2.TopLeft.X, MoveRect2.TopLeft.Y, 0f));
            this.spc.Add(new StylusPoint(MoveRect2.BottomRight.X, MoveRect2.BottomRight.Y, 0f));

            this.topmost.Strokes.Add(new RetrangleStroke(spc.Clone(), canvas.DefaultDrawingAttributes));
        }

        /// <summary>
        /// Right-edge clamp on x and top-edge clamp on y, so the bottom-left corner stays put. Left
        /// is read from MoveRect2, which keeps MoveRect1's left throughout this drag.
        /// </summary>
        public void ProcessRightTopMove(Point pt)
        {
            double movex = pt.X;
            double movey = pt.Y;

            movex = movex < PainterCanvas.currWidth ? movex : PainterCanvas.currWidth;
            movex = movex > MoveRect1.Left + MinImageWidth ? movex : MoveRect1.Left + MinImageWidth;

            movey = movey > 0 ? movey : 0;
            movey = movey < MoveRect1.Bottom - MinImageHeight ? movey : MoveRect1.Bottom - MinImageHeight;

            this.MoveRect2 = new Rect(this.MoveRect2.Left, movey, movex - this.MoveRect2.Left, MoveRect1.Bottom - movey);

            if (lastStroke != null)
            {
                this.canvas.Strokes.Remove(lastStroke);
            }

            this.topmost.Strokes.Clear();
            this.lastStroke = new ImageInsertStroke(spc.Clone(), canvas.DefaultDrawingAttributes, inputImage, MoveRect2);
            this.canvas.Strokes.Add(lastStroke);

            this.spc.Clear();
            this.spc.Add(new StylusPoint(MoveRect2.TopLeft.X, MoveRect2.TopLeft.Y, 0f));
            this.spc.Add(new StylusPoint(MoveRect2.BottomRight.X, MoveRect2.BottomRight.Y, 0f));

            this.topmost.Strokes.Add(new RetrangleStroke(spc.Clone(), canvas.DefaultDrawingAttributes));
        }

        /// <summary>
        /// Right-edge and bottom-edge clamps together, so the top-left corner stays put.
        /// </summary>
        public void ProcessRightBottomMove(Point pt)
        {
            double movex = pt.X;
            double movey = pt.Y;

            movex = movex < PainterCanvas.currWidth ? movex : PainterCanvas.currWidth;
            movex = movex > MoveRect1.Left + MinImageWidth ? movex : MoveRect1.Left + MinImageWidth;

            movey = movey < PainterCanvas.currHeight ? movey : PainterCanvas.currHeight;
            movey = movey > MoveRect1.Top + MinImageHeight ? movey : MoveRect1.Top + MinImageHeight;

            this.MoveRect2 = new Rect(this.MoveRect2.Left, this.MoveRect2.Top, movex - this.MoveRect2.Left, movey - MoveRect1.Top);

            if (lastStroke != null)
            {
                this.canvas.Strokes.Remove(lastStroke);
            }

            this.topmost.Strokes.Clear();
            this.lastStroke = new ImageInsertStroke(spc.Clone(), canvas.DefaultDrawingAttributes, inputImage, MoveRect2);
            this.canvas.Strokes.Add(lastStroke);

            this.spc.Clear();
            this.spc.Add(new StylusPoint(MoveRect2.TopLeft.X, MoveRect2.TopLeft.Y, 0f));
            this.spc.Add(new StylusPoint(MoveRect2.BottomRight.X, MoveRect2.BottomRight.Y, 0f));

            this.topmost.Strokes.Add(new RetrangleStroke(spc.Clone(), canvas.DefaultDrawingAttributes));
        }

        /// <summary>
        /// Shifts MoveRect1 by the pointer's offset from basePoint, with no clamping, so the image
        /// may be dragged partly or fully off the canvas. With basePoint (50, 60), MoveRect1 at
        /// (40, 40) and the pointer at (70, 65), the rectangle moves to (60, 45).
        /// </summary>
        public void ProcessMove(Point pt)
        {
            double offsetx = pt.X - this.basePoint.X;
            double offsety = pt.Y - this.basePoint.Y;

            double movex = MoveRect1.X + offsetx;
            double movey = MoveRect1.Y + offsety;

            this.MoveRect2 = new Rect(movex, movey, MoveRect1.Width, MoveRect1.Height);

            if (lastStroke != null)
            {
                this.canvas.Strokes.Remove(lastStroke);
            }

            this.topmost.Strokes.Clear();
            this.lastStroke = new ImageInsertStroke(spc.Clone(), canvas.DefaultDrawingAttributes, inputImage, MoveRect2);
            this.canvas.Strokes.Add(lastStroke);

            this.spc.Clear();
            this.spc.Add(new StylusPoint(MoveRect2.TopLeft.X, MoveRect2.TopLeft.Y, 0f));
            this.spc.Add(new StylusPoint(MoveRect2.BottomRight.X, MoveRect2.BottomRight.Y, 0f));

            this.topmost.Strokes.Add(new RetrangleStroke(spc.Clone(), canvas.DefaultDrawingAttributes));
        }

        /// <summary>
        /// A corner counts only where two edge zones meet, and that area lies just inside the
        /// rectangle, because each edge test requires the other coordinate to be strictly between
        /// the rectangle's bounds.
        /// </summary>
        private bool IsNearLeftTop(Point pt)
        {
            if (IsNearUpLine(pt) && IsNearLeftLine(pt))
            {
                return true;
            }
            return false;
        }
        private bool IsNearLeftBottom(Point pt)
        {
            if (IsNearBottonLine(pt) && IsNearLeftLine(pt))
            {
                return true;
            }
            return false;
        }
        private bool IsNearRightTop(Point pt)
        {
            if (IsNearUpLine(pt) && IsNearRightLine(pt))
            {
                return true;
            }
            return false;
        }
        private bool IsNearRightBottom(Point pt)
        {
            if (IsNearBottonLine(pt) && IsNearRightLine(pt))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// True when the pointer is less than 4 pixels above or below the top edge and strictly
        /// between the left and right edges; the other three line tests follow the same pattern.
        /// </summary>
        private bool IsNearUpLine(Point pt)
        {
            if (Math.Abs(pt.Y - MoveRect2.Top) < 4.0 && pt.X > MoveRect2.X && pt.X < MoveRect2.Right)
            {
                return true;
            }
            return false;
        }
        private bool IsNearBottonLine(Point pt)
        {
            if (Math.Abs(pt.Y - MoveRect2.Bottom) < 4.0 && pt.X > MoveRect2.X && pt.X < MoveRect2.Right)
            {
                return true;
            }
            return false;
        }
        private bool IsNearLeftLine(Point pt)
        {
            if (Math.Abs(pt.X - MoveRect2.Left) < 4.0 && pt.Y > MoveRect2.Y && pt.Y < MoveRect2.Bottom)
            {
                return true;
            }
            return false;
        }
        private bool IsNearRightLine(Point pt)
        {
            if (Math.Abs(pt.X - MoveRect2.Right) < 4.0 && pt.Y > MoveRect2.Y && pt.Y < MoveRect2.Bottom)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Scales the stored image by the ratio of the target size to its own size; an 800 x 400
        /// image committed at 400 x 200 gets factors 0.5 and 0.5. The result is frozen, like the
        /// input.
        /// </summary>
        private WriteableBitmap GetTransformBitmap(double width, double height)
        {
            ScaleTransform st = new ScaleTransform(width / inputImage.Width, height / inputImage.Height);
            TransformedBitmap bitmap = new TransformedBitmap(inputImage, st);
            WriteableBitmap writeBitmap = new WriteableBitmap(bitmap);
            writeBitmap.Freeze();

            return writeBitmap;
        }
        /// <summary>
        /// Blends source, a packed four-byte-per-pixel image of rect's size, onto dst at rect's
        /// position, skipping rows and columns that fall outside the canvas. Both strides are in
        /// bytes.
        /// </summary>
        private void BlendRect2Bitmap(byte[] dst, int DStride, Int32Rect rect, byte[] source, int SStride)
        {
            //这个rect单位是像素
            int X = rect.X;
            int Y = rect.Y;

            // The destination start is clamped into the canvas; the begin and end values below
            // choose which source rows and columns are blended.
            X = X > 0 ? X : 0;
            X = X < PainterCanvas.currWidth ? X : PainterCanvas.currWidth;

            Y = Y > 0 ? Y : 0;
            Y = Y < PainterCanvas.currHeight ? Y : PainterCanvas.currHeight;

            int beginH = 0;
            int beginW = 0;
            int endH = rect.Height;
            int endW = rect.Width;

            // Rows above the canvas are skipped. With rect.Y = -5, Height 20 and a 600-high
            // canvas, beginH is 5, so source rows 5 to 19 land on layer rows 0 to 14.
            if (rect.Y < 0)
            {
                beginH = -rect.Y;
            }

            // Rows past the bottom are cut: with rect.Y 590 and Height 20 on a 600-high canvas,
            // endH becomes 10.
            if (endH + rect.Y > PainterCanvas.currHeight)
            {
                endH = PainterCanvas.currHeight - rect.Y;
            }

            if (rect.X < 0)
            {
                beginW = -rect.X;
            }

            if (endW + rect.X > PainterCanvas.currWidth)
            {
                endW = PainterCanvas.currWidth - rect.X;
            }

            int FromOffset, ToOffset;
            // j walks layer rows from the clamped Y while i walks source rows, so the two stay
            // beginH apart.
            for (int i = beginH, j = Y; i < endH; i++, j++)//每行循环
            {
                ToOffset = j * DStride + X * 4;
                FromOffset = i * SStride;

                // The layer pixel lies beginW columns left of the source pixel, because X was
                // clamped to 0. With rect.X = -3, source column 3 lands on layer column 0. Pixels
                // with zero source alpha are skipped. This leaves the layer untouched and keeps outAlpha
                // above zero for the division below.
                for (int p = beginW; p < endW; p++)//每列循环
                {
                    //获取alpha值
                    if (source[FromOffset + 4 * p + 3] != 0)
                    {
                        // Source-over alpha: the result alpha is a_d + a_s - a_d*a_s. With a layer
                        // alpha of 255 and a source alpha of 128, dstAlpha is 1 and outAlpha stays 1.
                        double dstAlpha = (dst[ToOffset + 4 * p - beginW * 4 + 3]) / 255.0;
                        double srcAlpha = (source[FromOffset + 4 * p + 3]) / 255.0;
                        double outAlpha = dstAlpha + srcAlpha - dstAlpha * srcAlpha;

                        // Colour is mixed by each side's share of the result alpha. Over a fully
                        // transparent layer pixel, outAlpha equals srcAlpha, srcShare is 1 and the
                        // source colour is copied; over an opaque one, srcShare equals srcAlpha.
                        // Casting to byte truncates each result.
                        double srcShare = srcAlpha / outAlpha;
                        double dstShare = 1 - srcShare;


                        dst[ToOffset + 4 * p - beginW * 4] = (byte)((dst[ToOffset + 4 * p - beginW * 4]) * dstShare + srcShare * (source[FromOffset + p * 4]));               //B
                        dst[ToOffset + 4 * p - beginW * 4 + 1] = (byte)((dst[ToOffset + 4 * p - beginW * 4 + 1]) * dstShare + srcShare * (source[FromOffset + p * 4 + 1]));       //G
                        dst[ToOffset + 4 * p - beginW * 4 + 2] = (byte)((dst[ToOffset + 4 * p - beginW * 4 + 2]) * dstShare + srcShare * (source[FromOffset + p * 4 + 2]));        //R
                        dst[ToOffset + 4 * p - beginW * 4 + 3] = (byte)(outAlpha * 255);
                    }
                }
            }
        }
    }
}

/*
 * Implements a freehand lasso selection that lifts pixels out of the current layer and lets the
 * user drag them to a new place. The base Tool's pointer events are routed by mMode through three
 * stages: starting a trace, extending it until a LockSetStroke reports it closed, and moving the
 * floating image. When the trace closes, Turn2MoveImageMode builds a mask, copies the masked
 * pixels out of PainterCanvas.currLayerData into copiedRect, clears them from the layer and shows
 * them as a floating bitmap. Dragging only moves rectangles and strokes; Clear blends the floating
 * pixels back at their final spot and saves undo history, while Cancel restores the layer from the
 * back buffer. Every pixel buffer is a Bgra32 byte array whose stride is its width times 4, shared
 * through PainterCanvas.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DiaryNameSpace;
using System.Windows.Ink;
using PaintTools;
using System.Collections.Generic;

namespace DiaryNameSpace
{
    public class LockSetTool : Tool
    {
        /// <summary>
        /// Stages of one selection: SelectFirstPoint waits for a press, SelectClosedCurve extends
        /// the trace on each move, and MoveSelectRectImage holds the lifted pixels until they are
        /// dropped or discarded.
        /// </summary>
        enum SelectMode { SelectFirstPoint, SelectClosedCurve, MoveSelectRectImage };

        Cursor OnSelectPointCursor = CursorFactory.GetLassoSelectToolCursor();
        Cursor OnSelectCursor = CursorFactory.GetPanToolCursor();
        Cursor OnMoveSelectedCurosr = CursorFactory.GetPanToolCursorMouseDown();

        DtCanvas canvas;
        InkCanvas mostTopCanvas;
        int layer;
        SelectMode mMode;
        /// <summary>
        /// ptList holds the traced points. ptListCurve holds, at index i, the densified segment
        /// from ptList[i] to ptList[i+1], so both lists must always be trimmed together.
        /// </summary>
        StylusPointCollection ptList = new StylusPointCollection();
        List<StylusPointCollection> ptListCurve = new List<StylusPointCollection>();
        bool basePointDown;
        Stroke lastStroke;
        const double Range = 25;
        bool FindCurve;  
        /// <summary>
        /// Orignalrect is the padded bounding box of the closed trace. It fixes the size of
        /// copiedRect and selectImage and keeps marking where the pixels were lifted from.
        /// </summary>
        Rect Orignalrect = new Rect();
        StylusPointCollection OrigintPoint = new StylusPointCollection();
        /// <summary>
        /// MoveRect1 and MovePoint1 hold the selection's position at the start of the current drag,
        /// and MoveRect2 and MovePoint2 hold its live position. OnImageUp copies the live pair back
        /// into the first pair.
        /// </summary>
        Rect MoveRect1 = new Rect();
        StylusPointCollection MovePoint1 = new StylusPointCollection();
        Rect MoveRect2 = new Rect();
        StylusPointCollection MovePoint2 = new StylusPointCollection();
        List<Point> ps = new List<Point>();
        /// <summary>
        /// Mask is indexed [x, y] relative to Orignalrect's top-left corner; 1 marks a pixel inside
        /// the lasso and 0 a pixel outside it.
        /// </summary>
        int[,] Mask;
        /// <summary>
        /// selectImage is static and replaced on each lift. OnImageDown, OnImageMove and
        /// OnImageRightUp read its size to keep Mask indices in range.
        /// </summary>
        public static WriteableBitmap selectImage;
        bool IsRectMoved;
        bool isDrag;
        Point moveBase;
        /// <summary>
        /// tmpOriginal is the layer with the selected pixels cleared and is the base every moved
        /// commit blends onto. copiedRect holds only the selected pixels, with stride
        /// Orignalrect.Width * 4. lastResult holds the layer as it was before clearing, until a
        /// moved commit replaces it with the composed layer.
        /// </summary>
        byte[] tmpOriginal;
        byte[] copiedRect;
        byte[] lastResult;
        public static WriteableBitmap copyBitmap;
        /// <summary>
        /// Page index captured when the pixels are lifted; the history and preview updates use it.
        /// </summary>
        int SelectIndex = -1;

        public LockSetTool(DtCanvas canvas, InkCanvas mostTopCanvas, int layerIndex)
        {
            layer = layerIndex;
            this.mMode = SelectMode.SelectFirstPoint;
            this.canvas = canvas;
            this.mostTopCanvas = mostTopCanvas;
        }

        ~LockSetTool()
        {
            this.canvas = null;
        }

        /// <summary>
        /// True only while a trace is being drawn, not while lifted pixels are floating.
        /// </summary>
        public bool isLocking(){
            return mMode == SelectMode.SelectClosedCurve;
        }



        /// <summary>
        /// Truncates the point to whole pixels and hands it to the handler for the current stage;
        /// the result is always false.
        /// </summary>
        public override bool OnDown(System.Windows.Point pt)
        {
            pt = new System.Windows.Point((int)pt.X, (int)pt.Y);
            switch (mMode)
            {
                case SelectMode.SelectFirstPoint:
                    OnSelectDown(pt);
                    break;
                case SelectMode.SelectClosedCurve:
                    OnSelectClosedCurveDown(pt);
                    break;
                case SelectMode.MoveSelectRectImage:
                    OnImageDown(pt);
                    break;
                default:
                    break;
            }

            return false;
        }

        public override bool OnMove(System.Windows.Point pt)
        {
            // Besides truncating, this clamps the point to 0..currWidth-1 and 0..currHeight-1.
            // Traced points and drag offsets therefore never come from outside the canvas, though
            // a dragged rectangle can still reach past an edge.
            pt = new System.Windows.Point((int)pt.X, (int)pt.Y);
            pt.X = pt.X < 0 ? 0 : pt.X;
            pt.Y = pt.Y < 0 ? 0 : pt.Y;
            pt.X = pt.X > PainterCanvas.currWidth - 1 ? PainterCanvas.currWidth - 1 : pt.X;
            pt.Y = pt.Y > PainterCanvas.currHeight - 1 ? PainterCanvas.currHeight - 1 : pt.Y;
            switch (mMode)
            {
                case SelectMode.SelectFirstPoint:
                    OnSelectMove(pt);
                    break;
                case SelectMode.SelectClosedCurve:
                    OnSelectClosedCurveMove(pt);
                    break;
                case SelectMode.MoveSelectRectImage:
                    OnImageMove(pt);
                    break;
                default:
                    break;
            }
            return false;
        }

        public override bool OnUp(System.Windows.Point pt)
        {
            pt = new System.Windows.Point((int)pt.X, (int)pt.Y);
            switch (mMode)
            {
                case SelectMode.SelectFirstPoint:
                    OnSelectUp(pt);
                    break;
                case SelectMode.SelectClosedCurve:
                    OnSelectClosedCurveUp(pt);
                    break;
                case SelectMode.MoveSelectRectImage:
                    OnImageUp(pt);
                    break;
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Right presses go to the handlers named RightUp. The point is neither truncated nor
        /// clamped here.
        /// </summary>
        public override bool OnRightDown(System.Windows.Point pt)
        {
            switch (mMode)
            {
                case SelectMode.SelectFirstPoint:
                    OnSelectRightUp(pt);
                    break;
                case SelectMode.SelectClosedCurve:
                    OnSelectClosedCurveRightUp(pt);
                    break;
                case SelectMode.MoveSelectRectImage:
                    OnImageRightUp(pt);
                    break;
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Ends the current stage. In the move stage it commits: a moved selection is blended into
        /// the layer and saved to undo history, and an unmoved one has the layer restored from the
        /// back buffer. In any other stage it only drops the strokes and returns to
        /// SelectFirstPoint.
        /// </summary>
        public override void Clear()
        {
            Tool.SelectRectBitmap = null;

            canvas.Strokes.Clear();
            mostTopCanvas.Strokes.Clear();
            switch (mMode)
            {
                case SelectMode.SelectFirstPoint:
                    mMode = SelectMode.SelectFirstPoint;
                    break;
                case SelectMode.SelectClosedCurve:
                    mMode = SelectMode.SelectFirstPoint;
                    break;
                case SelectMode.MoveSelectRectImage:
                    if (IsRectMoved)
                    {
                        // Starting from tmpOriginal instead of the previous lastResult keeps
                        // earlier blends from stacking up. copiedRect is placed at MoveRect2, and
                        // BlendRect2Bitmap clips any part that lies off the canvas.
                        lastResult = (byte[])tmpOriginal.Clone();

                        // do blend
                        BlendRect2Bitmap(lastResult, PainterCanvas.currWidth * 4, new Int32Rect((int)this.MoveRect2.X, (int)this.MoveRect2.Y, (int)this.MoveRect2.Width, (int)this.MoveRect2.Height), copiedRect, (int)this.MoveRect2.Width * 4);
                        // Copies the composed pixels into the live layer buffer, then shows a
                        // frozen bitmap of them in both the layer image and its preview.
                        int max = PainterCanvas.currWidth * 4 * PainterCanvas.currHeight;
                        for (int i = 0; i < max; i++)
                        {
                            PainterCanvas.currLayerData[i] = lastResult[i];
                        }

                        WriteableBitmap bmp = new WriteableBitmap(PainterCanvas.currWidth, PainterCanvas.currHeight, 96, 96, PixelFormats.Bgra32, null);
                        bmp.WritePixels(new Int32Rect(0, 0, PainterCanvas.currWidth, PainterCanvas.currHeight), lastResult, PainterCanvas.currWidth * 4, 0);
                        bmp.Freeze();
                        PainterCanvas.currImageCtrl.Source = bmp;
                        PainterCanvas.currPreviewImage.Source = bmp;
                        canvas.Strokes.Clear();
                        mostTopCanvas.Strokes.Clear();

                        // save history
                        GobalVariable.undoredo.SaveRetanglePaintHistory(GobalVariable.EditingDiary, SelectIndex, PainterCanvas.currBackBufData, lastResult, new System.Windows.Int32Rect((int)this.Orignalrect.X, (int)this.Orignalrect.Y, (int)this.Orignalrect.Width, (int)this.Orignalrect.Height), new System.Windows.Int32Rect((int)this.MoveRect2.X, (int)this.MoveRect2.Y, (int)this.MoveRect2.Width, (int)this.MoveRect2.Height),layer);
                        // The back buffer still holds the pixels from before the selection when
                        // the history above is saved, with lastResult as the state after. Both the
                        // source and the destination rectangles are then passed to
                        // GraphicUtils.CopyPixelData together with the back buffer and the layer
                        // data.
                        PaintTools.GraphicUtils.CopyPixelData(PainterCanvas.currBackBufData, PainterCanvas.currLayerData, PainterCanvas.currBitmap.BackBufferStride, new Int32Rect((int)this.Orignalrect.X, (int)this.Orignalrect.Y, (int)this.Orignalrect.Width, (int)this.Orignalrect.Height));
                        PaintTools.GraphicUtils.CopyPixelData(PainterCanvas.currBackBufData, PainterCanvas.currLayerData, PainterCanvas.currBitmap.BackBufferStride, new Int32Rect((int)this.MoveRect2.X, (int)this.MoveRect2.Y, (int)this.MoveRect2.Width, (int)this.MoveRect2.Height));
                        GobalVariable.EditingDiary.UpdatePreview(SelectIndex, -1);
                        mMode = SelectMode.SelectFirstPoint;
                        isDrag = false;
                    }
                    else
                    {
                        // restore the layer from the back buffer
                        int max = PainterCanvas.currWidth * 4 * PainterCanvas.currHeight;
                        // An unmoved selection gets the back buffer's pixels back, which undoes
                        // the hole cut by Turn2MoveImageMode. The display uses lastResult, the
                        // copy taken before that cut.
                        for (int i = 0; i < max; i++)
                        {
                            PainterCanvas.currLayerData[i] = PainterCanvas.currBackBufData[i];
                        }
                        WriteableBitmap bmp = new WriteableBitmap(PainterCanvas.currWidth, PainterCanvas.currHeight, 96, 96, PixelFormats.Bgra32, null);
                        bmp.WritePixels(new Int32Rect(0, 0, PainterCanvas.currWidth, PainterCanvas.currHeight), lastResult, PainterCanvas.currWidth * 4, 0);
                        bmp.Freeze();
                        PainterCanvas.currImageCtrl.Source = bmp;
                        PainterCanvas.currPreviewImage.Source = bmp;
                        canvas.Strokes.Clear();
                        mostTopCanvas.Strokes.Clear();
                        mMode = SelectMode.SelectFirstPoint;
                        isDrag = false;
                    }
                    break;
                default:                    
                    break;
            }
        }

        /**
         * remove floating image and retore background.
         */
        public override void Cancel()
        {
            // Discards the floating pixels without saving history. If a lift has happened
            // (lastResult is set), the layer is restored from the back buffer and lastResult is
            // shown. Either way the strokes are removed and the tool returns to SelectFirstPoint.
            Tool.SelectRectBitmap = null;
            int max = PainterCanvas.currWidth * 4 * PainterCanvas.currHeight;
            if (lastResult != null)
            {
                for (int i = 0; i < max; i++)
                {
                    PainterCanvas.currLayerData[i] = PainterCanvas.currBackBufData[i];
                }
                WriteableBitmap bmp = new WriteableBitmap(PainterCanvas.currWidth, PainterCanvas.currHeight, 96, 96, PixelFormats.Bgra32, null);
                bmp.WritePixels(new Int32Rect(0, 0, PainterCanvas.currWidth, PainterCanvas.currHeight), lastResult, PainterCanvas.currWidth * 4, 0);
                bmp.Freeze();
                PainterCanvas.currImageCtrl.Source = bmp;
                PainterCanvas.currPreviewImage.Source = bmp;
            }
            canvas.Strokes.Clear();
            mostTopCanvas.Strokes.Clear();
            mMode = SelectMode.SelectFirstPoint;
            isDrag = false;            
        }

        /// <summary>
        /// Keeps the hole cut by Turn2MoveImageMode. History records the back buffer as the before
        /// state and the current layer, which still holds the cleared pixels, as the after state,
        /// over Orignalrect only. The floating copiedRect is dropped without being blended back.
        /// </summary>
        public override void CutSelected()
        {
            Tool.SelectRectBitmap = null;
            canvas.Strokes.Clear();
            mostTopCanvas.Strokes.Clear();
            // save history
            GobalVariable.undoredo.SavePaintHistory(GobalVariable.EditingDiary, SelectIndex, PainterCanvas.currBackBufData, PainterCanvas.currLayerData, new System.Windows.Int32Rect((int)this.Orignalrect.X, (int)this.Orignalrect.Y, (int)this.Orignalrect.Width, (int)this.Orignalrect.Height), layer);
            PaintTools.GraphicUtils.CopyPixelData(PainterCanvas.currBackBufData, PainterCanvas.currLayerData, PainterCanvas.currBitmap.BackBufferStride, new Int32Rect((int)this.Orignalrect.X, (int)this.Orignalrect.Y, (int)this.Orignalrect.Width, (int)this.Orignalrect.Height));
            GobalVariable.EditingDiary.UpdatePreview(SelectIndex, -1);
            mMode = SelectMode.SelectFirstPoint;
            isDrag = false;
        }

        public override void SelectAll()
        {
            base.SelectAll();
        }

        /// <summary>
        /// Clear runs before the layer index changes, so a pending move is committed and recorded
        /// against the layer it was lifted from.
        /// </summary>
        public override void OnLayerChanged(int layer)
        {
            Clear();
            this.layer = layer;
        }

        /// <summary>
        /// Starts a new trace from the pressed point and switches to SelectClosedCurve at once. The
        /// following up event therefore goes to OnSelectClosedCurveUp, which does nothing, and
        /// later OnMove calls keep extending the trace until it closes or a right press resets it.
        /// </summary>
        void OnSelectDown(Point pt)
        {
            canvas.Strokes.Clear();
            mostTopCanvas.Strokes.Clear();
            this.ptList.Clear();
            this.ptListCurve.Clear();
            this.ptList.Add(new StylusPoint((int)pt.X, (int)pt.Y, 0.5f));
            lastStroke = null;
            basePointDown = true;
            FindCurve = false;
            mMode = SelectMode.SelectClosedCurve;
        }

        /// <summary>
        /// The lasso cursor shows only strictly inside the canvas. Because OnMove clamps to 0, a
        /// point on the left or top edge (pt.X 0) gets the arrow.
        /// </summary>
        void OnSelectMove(Point pt)
        {
            if ((pt.X > 0 && pt.Y > 0) && (pt.X < PainterCanvas.currWidth && pt.Y < PainterCanvas.currHeight))
            {
                canvas.Cursor = OnSelectPointCursor;
            }
            else
            {
                canvas.Cursor = Cursors.Arrow;
            }
        }

        void OnSelectUp(Point pt)
        {
            // Acts only if the up event arrives while still in SelectFirstPoint. If no closed
            // curve was found, it removes the unfinished stroke and its points.
            if (!basePointDown) return;
            if (!FindCurve)
            {
                canvas.Strokes.Remove(lastStroke);
                mostTopCanvas.Strokes.Clear();
                ptList.Clear();
            }
            
        }

        void OnSelectRightUp(Point pt)
        {
        }

        void OnSelectClosedCurveDown(Point pt)
        {
        }

        /// <summary>
        /// Appends the clamped point and the densified segment from the previous point, then asks a
        /// LockSetStroke built from them whether the path has closed. IsClosedCurve returns the
        /// index where the loop starts, or -1.
        /// </summary>
        void OnSelectClosedCurveMove(Point pt)
        {
            if (FindCurve) return;
            if (!basePointDown) return;
            if (lastStroke != null) canvas.Strokes.Remove(lastStroke);
            mostTopCanvas.Strokes.Clear();

            pt.X = pt.X > 0 ? pt.X : 0;
            pt.X = pt.X < PainterCanvas.currWidth ? pt.X : PainterCanvas.currWidth;
            pt.Y = pt.Y > 0 ? pt.Y : 0;
            pt.Y = pt.Y < PainterCanvas.currHeight ? pt.Y : PainterCanvas.currHeight;

            ptList.Add(new StylusPoint((int)pt.X, (int)pt.Y, 0.5f));
            if (ptList.Count > 1)
            {
                ptListCurve.Add(GetLineCurve(ptList[ptList.Count - 2], ptList[ptList.Count - 1]));
            }
            
            lastStroke = new LockSetStroke(ptList.Clone(), ptListCurve, canvas.DefaultDrawingAttributes);
            int index;                    
            if ((index = ((LockSetStroke)lastStroke).IsClosedCurve()) != -1)
            {
                // Points and segments before the start of the loop are trimmed. With index 3, the
                // first three points and the first three segments go, and ptList[0] becomes the
                // loop's first point.
                for (; index > 0; index--)
                {
                    ptList.RemoveAt(0);
                    ptListCurve.RemoveAt(0);
                }
                // The closing segment and a repeat of the first point make the polygon explicit
                // for the bounding box and the mask.
                ptListCurve.Add(GetLineCurve(ptList[ptList.Count - 1], ptList[0]));
                ptList.Add(ptList[0]);

                // GetPointsRect
                Orignalrect = GetPointsRect(ptList);
                // Loops narrower or shorter than 5 pixels, padding included, are dropped through
                // Cancel instead of being lifted.
                if (Orignalrect.Width < 5 || Orignalrect.Height < 5)
                {
                    Cancel();
                    return;
                }
                // Both move rectangles start as copies of the original box; a drag moves only
                // MoveRect2 until OnImageUp.
                MoveRect1 = new Rect(Orignalrect.Left, Orignalrect.Top, Orignalrect.Width, Orignalrect.Height);
                MoveRect2 = new Rect(Orignalrect.Left, Orignalrect.Top, Orignalrect.Width, Orignalrect.Height);

                FindCurve = true;
                lastStroke = new LockSetStroke(ptList.Clone(), ptListCurve, canvas.DefaultDrawingAttributes);
                ((LockSetStroke)lastStroke).mRect = MoveRect2;

                Turn2MoveImageMode();
                return;
            }
            else
            {
                // mostTopCanvas was cleared above, so only the latest open trace is shown.
                lastStroke = new LockSetStroke(ptList.Clone(), ptListCurve, canvas.DefaultDrawingAttributes);

                mostTopCanvas.Strokes.Add(lastStroke);
                FindCurve = false;
            }
        }

        void OnSelectClosedCurveUp(Point pt)
        {
        }

        void OnSelectClosedCurveRightUp(Point pt)
        {
            // A right press while tracing abandons the trace and returns to SelectFirstPoint.
            // Setting basePointDown to false also makes OnSelectUp do nothing.
            FindCurve = false;
            basePointDown = false;
            ptList.Clear();
            mMode = SelectMode.SelectFirstPoint;
            canvas.Strokes.Clear();
            mostTopCanvas.Strokes.Clear();
            lastStroke = null;
        }

        /// <summary>
        /// Lifts the selected pixels. Mask must come from the closed LockSetStroke before
        /// getMaskBitmap and ClearRect run, because both read it. lastResult is cloned before the
        /// layer is cleared, so Cancel and an unmoved Clear can show the untouched layer.
        /// tmpOriginal and the live layer both get the hole, and the live layer is shown without
        /// the selection while the image stroke draws the floating pixels.
        /// </summary>
        public void Turn2MoveImageMode()
        {
            OrigintPoint = ptList.Clone();
            MovePoint1 = ptList.Clone();
            MovePoint2 = ptList.Clone();
            Mask = ((LockSetStroke)lastStroke).getMark();
            selectImage = getMaskBitmap(Orignalrect);
            Tool.SelectRectBitmap = selectImage.Clone();
            Stroke imageStroke = new LockSetImageStroke(ptList.Clone(), canvas.DefaultDrawingAttributes);
            ((LockSetImageStroke)imageStroke).rect = MoveRect2;
            canvas.Strokes.Add(imageStroke);
            mostTopCanvas.Strokes.Add(lastStroke);

            // prepare clear background 
            tmpOriginal = (byte[])PainterCanvas.currLayerData.Clone();
            lastResult = (byte[])PainterCanvas.currLayerData.Clone();            
            ClearRect(tmpOriginal, MoveRect1);

            ClearRect(PainterCanvas.currLayerData, MoveRect1);
            IsRectMoved = false;

            WriteableBitmap bmp = new WriteableBitmap(PainterCanvas.currWidth, PainterCanvas.currHeight, 96, 96, PixelFormats.Bgra32, null);
            bmp.WritePixels(new Int32Rect(0, 0, PainterCanvas.currWidth, PainterCanvas.currHeight), PainterCanvas.currLayerData, PainterCanvas.currWidth * 4, 0);
            bmp.Freeze();
            PainterCanvas.currImageCtrl.Source = bmp;
            PainterCanvas.currPreviewImage.Source = bmp;
            mMode = SelectMode.MoveSelectRectImage;
            SelectIndex = GobalVariable.CurrentIndex;
        }

        private void OnImageDown(System.Windows.Point pt)
        {
            // Pressing on a selected pixel starts a drag from that point; pressing anywhere else
            // commits through Clear.
            if (MoveRect2.Contains(pt))
            {
                int x = (int)pt.X - (int)MoveRect2.X;
                int y = (int)pt.Y - (int)MoveRect2.Y;
                // Rect.Contains includes the right and bottom edges, so the local offset can equal
                // the width or height. The clamp keeps it a valid Mask index.
                x = x < (int)selectImage.Width ? x : (int)selectImage.Width - 1;
                y = y < (int)selectImage.Height ? y : (int)selectImage.Height - 1;
                if (Mask[x, y] == 1)
                {
                    moveBase = pt;
                    isDrag = true;
                    CursorFactory.GetPanToolCursor();
                    canvas.Cursor = OnMoveSelectedCurosr;
                    return;
                }
                else
                {
                    Clear();
                }
            }
            else
            {
                Clear();
            }
                
        }

        private void OnImageMove(System.Windows.Point pt)
        {
            if (MoveRect2.Contains(pt))
            {
                int x = (int)pt.X - (int)MoveRect2.X;
                int y = (int)pt.Y - (int)MoveRect2.Y;
                x = x < (int)selectImage.Width ? x : (int)selectImage.Width - 1;
                y = y < (int)selectImage.Height ? y : (int)selectImage.Height - 1;
                if (Mask[x, y] == 1)
                {
                    canvas.Cursor = OnSelectCursor;                    
                }
                else
                {
                    canvas.Cursor = Cursors.Arrow;
                } 
            }
            else
            {
                canvas.Cursor = Cursors.Arrow;
            }

            // Positions are recomputed from MoveRect1 and MovePoint1 plus the total offset since
            // the press, not added step by step. Example: MoveRect1 at (10, 10), a press at (30,
            // 30) and the pointer at (35, 28) give MoveRect2 at (15, 8).
            if (isDrag && lastStroke != null)
            {
                canvas.Cursor = OnMoveSelectedCurosr;
                IsRectMoved = true;
                double moveX = pt.X - moveBase.X;
                double moveY = pt.Y - moveBase.Y;
                this.MoveRect2 = new Rect(MoveRect1.Left + moveX, MoveRect1.Top + moveY, MoveRect1.Width, MoveRect1.Height);
                this.MovePoint2.Clear();                
                for (int i = 0; i < MovePoint1.Count; i++)
                {
                    double movePointX = MovePoint1[i].X + moveX;
                    double movePointY = MovePoint1[i].Y + moveY;
                    this.MovePoint2.Add(new StylusPoint(movePointX, movePointY, 0.5f));                
                }
                

                // Both canvases are rebuilt on every move: the image stroke at the new rectangle,
                // and an outline on top.
                canvas.Strokes.Clear();
                mostTopCanvas.Strokes.Clear();
                lastStroke = new LockSetImageStroke(this.MovePoint2.Clone(), canvas.DefaultDrawingAttributes);
                ((LockSetImageStroke)lastStroke).rect = this.MoveRect2;
                canvas.Strokes.Add(lastStroke);


              
                mostTopCanvas.Strokes.Add(new LockSetStrokeOnTop(this.MovePoint2.Clone(), canvas.DefaultDrawingAttributes));
            }
        }

        private void OnImageUp(System.Windows.Point pt)
        {
            // Stores the dropped position as the base for the next drag, since OnImageMove
            // measures offsets from MoveRect1 and MovePoint1.
            if (isDrag)
            {
                MoveRect1 = new Rect(MoveRect2.Left, MoveRect2.Top, MoveRect2.Width, MoveRect2.Height);
                MovePoint1 = MovePoint2.Clone();
                isDrag = false;
            }
        }

        private void OnImageRightUp(System.Windows.Point pt)
        {
            // A right press on a selected pixel commits the move through Clear; a right press
            // anywhere else discards it through Cancel. The cursor is reset in both cases.
            if (MoveRect2.Contains(pt))
            {
                int x = (int)pt.X - (int)MoveRect2.X;
                int y = (int)pt.Y - (int)MoveRect2.Y;
                x = x < (int)selectImage.Width ? x : (int)selectImage.Width - 1;
                y = y < (int)selectImage.Height ? y : (int)selectImage.Height - 1;
                if (Mask[x, y] == 1)
                {
                    Clear();
                }
                else
                {
                    Cancel();
                }
            }
            else
            {
                Cancel();
            }
            canvas.Cursor = Cursors.Arrow;
        }
        

        /// <summary>
        /// Densifies a straight segment. While PologonMath.distanc between neighbours i and i+1
        /// exceeds 0.4, their midpoint is inserted and the same pair is checked again, so the gap
        /// after index i keeps halving before i advances. The result starts at begin and ends at
        /// end.
        /// </summary>
        StylusPointCollection GetLineCurve(StylusPoint begin, StylusPoint end)
        {
            StylusPointCollection spc = new StylusPointCollection();
            spc.Add(begin);
            spc.Add(end);
            for (int i = 0; i != spc.Count - 1; i++)
            {
                while (PologonMath.distanc(spc[i], spc[i + 1]) > 0.4)
                {
                    double dx = spc[i + 1].X - spc[i].X;
                    double dy = spc[i + 1].Y - spc[i].Y;
                    double x = spc[i + 1].X - 0.5 * dx;
                    double y = spc[i + 1].Y - 0.5 * dy;
                    spc.Insert(i + 1, new StylusPoint(x, y, 0.5f));
                }
            }
            return spc;
        }

        WriteableBitmap getMaskBitmap(Rect rect)
        {            
            // Copies the rectangle from the live layer into copiedRect, then zeroes every pixel
            // whose Mask entry is 0, leaving the lasso's pixels on a transparent ground.
            // copiedRect remains the source for BlendRect2Bitmap, and this must run before
            // ClearRect empties those pixels in the layer.
            copiedRect = new byte[(int)Orignalrect.Width * 4 * (int)Orignalrect.Height];
            Copy(copiedRect, (int)Orignalrect.Width * 4, new Int32Rect((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height), PainterCanvas.currLayerData, PainterCanvas.currWidth * 4);
            int copiedStride = (int)Orignalrect.Width * 4;
            for (int i = 0; i < (int)rect.Width; i++)
            {
                for (int j = 0; j < (int)rect.Height; j++)
                {
                    if (Mask[i, j] == 0)
                    {
                        int index = j * copiedStride + i * 4;
                        copiedRect[index] = 0;
                        copiedRect[index + 1] = 0;
                        copiedRect[index + 2] = 0;
                        copiedRect[index + 3] = 0;
                    }
                }
            }
            WriteableBitmap result = new WriteableBitmap((int)Orignalrect.Width, (int)Orignalrect.Height, 96, 96, PixelFormats.Bgra32, null);
            result.WritePixels(new Int32Rect(0, 0, (int)Orignalrect.Width, (int)Orignalrect.Height), copiedRect, copiedStride, 0);
            result.Freeze();
            return result;
        }

        bool IsInvalidPoint(StylusPointCollection ps, StylusPoint newPs)
        {
            return false;
        }

        bool IsClosedCurse(StylusPointCollection ps, StylusPoint newPs)
        {
            foreach (StylusPoint p in ps)
            {
                double d = (p.X - newPs.X) * (p.X - newPs.X) + (p.Y - newPs.Y) * (p.Y - newPs.Y);
                if (d < 1.0)
                {
                    return true;
                }
            }
            return false;
        }

        void BlendRect2Bitmap(byte[] dst, int DStride, Int32Rect rect, byte[] source, int SStride)
        {
            // Composites source over dst with straight-alpha over blending and clips rows and
            // columns that fall outside the canvas. Source pixels with alpha 0 are skipped, which
            // also keeps result_alpha above 0 for the division.
            int dp;
            int sp;
            int dstY = rect.Y;
            int dstX = rect.X;
            dstX = dstX > 0 ? dstX : 0;
            dstX = dstX < PainterCanvas.currWidth ? dstX : PainterCanvas.currWidth;
            dstY = dstY > 0 ? dstY : 0;
            dstY = dstY < PainterCanvas.currHeight ? dstY : PainterCanvas.currHeight;
            // Example for the bottom clip: on a 100-row canvas, a rect at Y 90 with height 20 gets
            // endY 10, so source rows 0 to 9 land on canvas rows 90 to 99.
            int startY = 0;
            int endY = rect.Height;
            // Rows above the canvas are skipped in the source while the destination starts at row
            // 0. Example: rect.Y -3 gives startY 3, so source row 3 lands on canvas row 0.
            if (rect.Y < 0)
            {
                startY = -rect.Y; //0 < startY < rect.Y - 1, destinate beyond, source before
            }
            else if (endY + rect.Y > PainterCanvas.currHeight)
            {
                // PainterCanvas.currHeight - rect.Y > 0
                endY = PainterCanvas.currHeight - rect.Y; ////destinate before, source beyond
            }

            int startX = 0;
            int endX = rect.Width;
            // Columns left of the canvas are skipped the same way. The "- 4 * startX" below
            // shifts them back so source column startX lands on canvas column dstX, which is 0.
            if (rect.X < 0)
            {
                startX = -rect.X;
            }
            else if (endX + rect.X > PainterCanvas.currWidth)
            {
                endX = PainterCanvas.currWidth - rect.X;
            }

            for (int y = startY, dstRow = dstY; y < endY; y++, dstRow++)
            {
                // dp points at the clipped start column dstX; within the row, x - startX counts
                // pixels from there.
                dp = dstRow * DStride + dstX * 4;
                sp = y * SStride;
                
                for (int x = startX; x < endX; x++)
                {
                    if (source[sp + 4 * x + 3] != 0)
                    {
                        // Example: a source pixel with alpha 255 over a cleared pixel with alpha 0
                        // gives result_alpha 1 and src_coeff 1, a full copy. Alpha 128 over an
                        // opaque pixel gives result_alpha 1 and src_coeff about 0.5, an even mix
                        // of the colours.
                        double dst_alpha = dst[dp + 4 * x - (4 * startX) + 3] / 255.0;
                        double src_alpha = source[sp + 4 * x + 3] / 255.0;
                        double result_alpha = dst_alpha + src_alpha - dst_alpha * src_alpha;
                        double src_coeff = src_alpha / result_alpha;
                        double dst_coeff = 1.0 - src_coeff;

                        dst[dp + 4 * x - (4 * startX) + 3] = (byte)(result_alpha * 255);
                        dst[dp + 4 * x - (4 * startX) + 0] = (byte)(dst[dp + 4 * x - (4 * startX) + 0] * dst_coeff + src_coeff * source[sp + x * 4 + 0]);
                        dst[dp + 4 * x - (4 * startX) + 1] = (byte)(dst[dp + 4 * x - (4 * startX) + 1] * dst_coeff + src_coeff * source[sp + x * 4 + 1]);
                        dst[dp + 4 * x - (4 * startX) + 2] = (byte)(dst[dp + 4 * x - (4 * startX) + 2] * dst_coeff + src_coeff * source[sp + x * 4 + 2]);                        
                    }
                }
            }
        }

        void DrawRect2Bitmap(byte[] dst, int DStride, Int32Rect rect, byte[] source, int SStride)
        {
            int dp;
            int sp;
            int dstY = rect.Y;
            int dstX = rect.X;
            dstX = dstX > 0 ? dstX : 0;
            dstX = dstX < PainterCanvas.currWidth ? dstX : PainterCanvas.currWidth;
            dstY = dstY > 0 ? dstY : 0;
            dstY = dstY < PainterCanvas.currHeight ? dstY : PainterCanvas.currHeight;
            int startY = 0;
            int endY = rect.Height;
            if (rect.Y < 0)
            {
                startY = -rect.Y; //0 < startY < rect.Y - 1, destinate beyond, source before
            }
            else if (endY + rect.Y > PainterCanvas.currHeight)
            {
                // PainterCanvas.currHeight - rect.Y > 0
                endY = PainterCanvas.currHeight - rect.Y; ////destinate before, source beyond
            }

            int startX = 0;
            int endX = rect.Width;
            if (rect.X < 0)
            {
                startX = -rect.X;
            }
            else if (endX + rect.X > PainterCanvas.currWidth)
            {
                endX = PainterCanvas.currWidth - rect.X;
            }

            for (int y = startY, dstRow = dstY; y < endY; y++, dstRow++)
            {
                dp = dstRow * DStride + dstX * 4;
                sp = y * SStride;

                for (int x = startX*4; x < endX*4; x++)
                {
                    dst[dp + x - (4 * startX)] = source[sp + x];
                }
            }
        }

        /// <summary>
        /// Copies rect.Height rows of DStride bytes each, reading source from column rect.X of row
        /// rect.Y onward. DStride must equal rect.Width * 4, and the rectangle must lie inside
        /// source, since nothing is clipped.
        /// </summary>
        void Copy(byte[] dst, int DStride, Int32Rect rect, byte[] source, int SStride)
        {
            int dp;
            int sp;
            for (int y = 0, srcRow = rect.Y; y < rect.Height; y++, srcRow++)
            {
                dp = y * DStride;
                sp = srcRow * SStride + rect.X * 4;

                for (int x = 0; x < DStride; x++)
                {
                    dst[dp + x] = source[sp + x];
                }
            }
        }

        void CopyRect(Rect rect, int layer)
        {
            byte[] source = new byte[(int)rect.Width * 4 * (int)rect.Height];
            Copy(source, (int)rect.Width * 4, new Int32Rect((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height), PainterCanvas.currLayerData, PainterCanvas.currWidth * 4);
            copyBitmap = new WriteableBitmap((int)rect.Width, (int)rect.Height, 96, 96, PixelFormats.Bgra32, null);
            copyBitmap.WritePixels(new Int32Rect(0, 0, (int)rect.Width, (int)rect.Height), source, (int)rect.Width * 4, 0);
            copyBitmap.Freeze();
        }

        /// <summary>
        /// Uses the full canvas stride, so rect is in canvas coordinates.
        /// </summary>
        void ClearRect(byte[] dst, Rect rect)
        {
            ClearRect(dst, PainterCanvas.currWidth * 4, rect);
        }

        void ClearRect(byte[] dst, int DStride, Rect rect)
        {
            // Zeroes all four bytes of each pixel inside rect whose Mask entry is 1. This is the
            // inverse of the masking in getMaskBitmap, so the lifted pixels leave a transparent
            // hole. Mask is read relative to rect's top-left corner.
            int dp;
            for (int y = (int)rect.Y; y < (int)rect.Bottom; y++)
            {
                dp = y * DStride + (int)rect.X * 4;

                for (int x = 0; x < (int)rect.Width; x++)
                {
                    if (Mask[x, y - (int)rect.Y] == 1)
                    {
                        dst[dp + x * 4] = 0;
                        dst[dp + x * 4 + 1] = 0;
                        dst[dp + x * 4 + 2] = 0;
                        dst[dp + x * 4 + 3] = 0;
                    }
                }
            }
        }
    

        /// <summary>
        /// Returns the trace's bounding box padded by 4 pixels on the left and top and clamped to
        /// the canvas. Example on a 200-pixel-wide canvas: x from 20 to 60 gives minX 16 and, since
        /// 52 is below 184, width 48, reaching 64. x from 150 to 195 gives minX 146 and width 54,
        /// which ends at the canvas edge.
        /// </summary>
        Rect GetPointsRect(StylusPointCollection spc)
        {
            // The minimums start at 10000, so points are expected to lie below that value.
            double minX = 10000, minY = 10000, maxX = 0, maxY = 0;
            foreach (StylusPoint spt in spc)
            {
                minX = Math.Min(spt.X, minX);
                maxX = Math.Max(spt.X, maxX);
                minY = Math.Min(spt.Y, minY);
                maxY = Math.Max(spt.Y, maxY);
            }

            minX = minX - 4 > 0 ? minX - 4 : 0;
            minY = minY - 4 > 0 ? minY - 4 : 0;
            double rectW = maxX - minX + 8 < PainterCanvas.currWidth - minX ? maxX - minX + 4 : PainterCanvas.currWidth - minX;
            double rectH = maxY - minY + 8 < PainterCanvas.currHeight - minY ? maxY - minY + 8 : PainterCanvas.currHeight - minY;

            return new Rect(minX, minY, rectW, rectH);
        }
    }
}
